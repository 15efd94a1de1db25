/*
 * Lets the property grid edit a CellSource either as one line of text or as an expandable entry.
 * When expanded, the entry shows SourceType plus the single value property that matches the
 * current SourceType. ConvertFrom parses typed text: quoted text becomes a constant, an integer
 * becomes a column index, and any other text becomes a column name. An int is also accepted
 * directly as an index. ConvertTo relies on CellSource.ToString for the reverse direction.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Renvaren.Controls.Design;


namespace Renvaren.Controls.Design
{
    internal class CellSourceConverter: TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (value is CellSource)
            {
                CellSource cs = (CellSource)value;

                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
                // The second descriptor follows the current SourceType: ConstantData, ColumnName
                // or ColumnIndex.
                PropertyDescriptor pdType = pdc.Find("SourceType", false);
                PropertyDescriptor pdValue = null;
                switch (cs.SourceType)
                {
                    case CellSourceType.Constant:
                        pdValue = pdc.Find("ConstantData", false);
                        break;
                    case CellSourceType.ColumnName:
                        pdValue = pdc.Find("ColumnName", false);
                        break;
                    case CellSourceType.ColumnIndex:
                        pdValue = pdc.Find("ColumnIndex", false);
                        break;
                }

                return new PropertyDescriptorCollection(new PropertyDescriptor[] {pdType, pdValue});
            }
            return base.GetProperties(context, value, attributes);
        }
        
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            // Accepting int lets a column index be assigned directly, without going through text.
            if (sourceType == typeof(int))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string s = (string)value;

                // Empty text gives an empty constant, not a column name. Examples: 'abc' and "abc"
                // give Constant abc, 3 gives ColumnIndex 3, and Price gives ColumnName Price.
                if (s == null || s == "")
                    return new CellSource(CellSourceType.Constant, s);
                if (s.StartsWith("'"))
                {
                    // TrimStart and TrimEnd strip every leading and trailing quote. So ''x''
                    // becomes x, and 'x with no closing quote also becomes x.
                    s = s.TrimStart(new char[]{'\''});
                    s = s.TrimEnd(new char[]{'\''});
                    return new CellSource(CellSourceType.Constant, s);
                }
                // The same rule applies to double quotes.
                if (s.StartsWith("\""))
                {
                    s = s.TrimStart(new char[]{'"'});
                    s = s.TrimEnd(new char[]{'"'});
                    return new CellSource(CellSourceType.Constant, s);
                }

                try
                {
                    // Convert.ToInt32 parses with the current culture and allows surrounding
                    // spaces, so " 12 " gives index 12. Text such as 12a, or a number beyond the
                    // int range, throws and becomes a column name.
                    return new CellSource(CellSourceType.ColumnIndex, Convert.ToInt32(s));
                }
                catch(Exception)
                {
                    return new CellSource(CellSourceType.ColumnName, s);
                }
            }
            else if (value is int)
            {
                // The boxed int is passed on unchanged as the index.
                return new CellSource(CellSourceType.ColumnIndex, value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is CellSource)
            {
                // Whether this text can be read back depends on ToString following the quoting
                // rules used in ConvertFrom.
                return value.ToString();
            }
            return base.ConvertTo (context, culture, value, destinationType);
        }
    }
}
