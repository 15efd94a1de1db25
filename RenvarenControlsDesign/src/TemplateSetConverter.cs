/*
 * Lets code serialization recreate a TemplateSet by calling its public parameterless constructor.
 * The descriptor is marked incomplete, so the serializer still writes the set's properties after
 * construction. Any other destination type or value goes to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Renvaren.Controls.Design
{
    internal class TemplateSetConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && value is TemplateSet)
            {
                Type type = typeof(TemplateSet);
                // If TemplateSet has no public parameterless constructor, ci is null and the base
                // converter is asked instead.
                System.Reflection.ConstructorInfo ci = type.GetConstructor(new Type[0]);
                if (ci != null)
                {
                    return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, new object[0], false);
                }
            }
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
