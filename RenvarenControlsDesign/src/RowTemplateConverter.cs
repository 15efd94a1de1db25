/*
 * Tells code serialization how to recreate row templates and rows. A RowTemplate is rebuilt from
 * its parameterless constructor with an incomplete descriptor, so its properties are written after
 * construction. A row is rebuilt from a single constructor call that carries its template indexes
 * and string data. That descriptor is complete, so no property assignments follow. Both converters
 * stay expandable in the property grid.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;


namespace Renvaren.Controls.Design
{
    /// <summary>
    /// Type converter that is used for conversion of a template into serialized code. No UI part is necessary.
    /// </summary>
    internal class RowTemplateConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && value is RowTemplate)
            {
                // The static type is used, so a value of a type derived from RowTemplate is still
                // recreated as a plain RowTemplate.
                Type type = typeof(RowTemplate);
                ConstructorInfo ci = type.GetConstructor(new Type[0]);
                if (ci != null)
                {
                    return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, new object[0], false);
                }
            }
            return base.ConvertTo (context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Type converter that is used for conversion of a row into serialized code. No UI part is necessary.
    /// </summary>
    internal class RowConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                // The values come from a copy made through Row's copy constructor. The type checks
                // below still test the original value.
                Row row = new Row((Row)value);
                int index = row.TemplateIndex;
                object[] args;
                // Checked before Row, so header rows use the two-argument constructor (template
                // index and string data). Other rows use the three-argument one.
                if (value is HeaderRow)
                {
                    Type type = typeof(HeaderRow);
                    // Matched by exact parameter types int and IList. If no constructor matches,
                    // the base converter handles the request.
                    ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(int), typeof(System.Collections.IList) });
                    if (ci != null)
                    {
                        args = new object[] { index, row.StringData };
                        // Marked complete because the constructor arguments carry the whole row,
                        // so the serializer adds no property assignments.
                        return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, args, true);
                    }
                }
                else if (value is Row)
                {
                    Type type = typeof(Row);
                    ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(System.Collections.IList) });
                    if (ci != null)
                    {
                        // For example, a row with TemplateIndex 0, SelectedTemplateIndex 1 and two
                        // strings is emitted as one constructor call with 0, 1 and that string
                        // list.
                        args = new object[] { row.TemplateIndex, row.SelectedTemplateIndex, row.StringData};
                        return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, args, true);
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
