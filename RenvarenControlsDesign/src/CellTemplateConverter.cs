/*
 * Lets a Cell expand in the property grid with its own properties. It also tells code
 * serialization to recreate a cell through a public parameterless constructor. The
 * InstanceDescriptor is marked incomplete, so the serializer still writes the cell's property
 * values after the constructor call.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Renvaren.Controls.Design
{
    internal class CellTemplateConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (value is Cell)
            {
                return TypeDescriptor.GetProperties(value, attributes);
            }
            return base.GetProperties(context, value, attributes);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && value is Cell)
            {
                Type type = value.GetType();
                // The runtime type is used, so a derived cell type is constructed as itself. If
                // that type has no public parameterless constructor, conversion goes to the base
                // converter.
                ConstructorInfo ci = type.GetConstructor(new Type[0]);
                if (ci != null)
                {
                    return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, new object[0], false);
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
