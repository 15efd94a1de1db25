/*
 * Converts strings or integers to CellSource values for the property grid and shows only the
 * sub-properties that apply to the current source type. A string in quotes becomes a constant,
 * text that parses as an integer becomes a column index, and any other text becomes a column name.
 * A bare int becomes a column index. Converting back to text uses CellSource's own ToString.
 */
using System;
using System.ComponentModel;

namespace Renvaren.Controls.Design
{
	internal class CellSourceConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Shows SourceType plus the one data property that matches it; for example, with
			// ColumnName the grid lists only SourceType and ColumnName and hides ConstantData and
			// ColumnIndex.
			if (value is CellSource)
			{
				CellSource source = (CellSource)value;
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
				PropertyDescriptor typep = pdc.Find("SourceType", false);
				PropertyDescriptor datap = null;
				switch (source.SourceType)
				{
					case CellSourceType.Constant:
						datap = pdc.Find("ConstantData", false);
						break;
					case CellSourceType.ColumnName:
						datap = pdc.Find("ColumnName", false);
						break;
					case CellSourceType.ColumnIndex:
						datap = pdc.Find("ColumnIndex", false);
						break;
				}
				return new PropertyDescriptorCollection(new PropertyDescriptor[]{typep, datap});
			}
			return base.GetProperties(context, value, attributes);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			else if (sourceType == typeof(int))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				string str = (string)value;
				// An empty string becomes an empty constant rather than a column name.
				if (str == null || str == String.Empty)
				{
					return new CellSource(CellSourceType.Constant, str);
				}
				if (str.StartsWith("\'"))
				{
					// Trimming removes every leading and trailing quote, so 'abc' gives the
					// constant abc and ''a'' gives a.
					str = str.TrimStart(new char[] { '\'' });
					str = str.TrimEnd(new char[] { '\'' });
					return new CellSource(CellSourceType.Constant, str);
				}
				else if (str.StartsWith("\""))
				{
					str = str.TrimStart(new char[] { '"' });
					str = str.TrimEnd(new char[] { '"' });
					return new CellSource(CellSourceType.Constant, str);
				}
				else
				{
					try
					{
						// "12" becomes column index 12; text that fails to convert, including
						// numbers beyond int range such as 99999999999, reaches the catch and is
						// used as a column name.
						int intNum = Convert.ToInt32(str);
						return new CellSource(CellSourceType.ColumnIndex, intNum);
					}
					catch (Exception)
					{
						return new CellSource(CellSourceType.ColumnName, str);
					}
				}

			}
			else if (value is int)
			{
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

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is CellSource)
			{
				return value.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

	}
}
