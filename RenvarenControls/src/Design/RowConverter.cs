/*
 * Turns a row into a constructor call for code serialization. It passes the row's template indices
 * and string data as arguments, so no separate property assignments are needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace Renvaren.Controls.Design
{
	internal class RowConverter : ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				// value must be a Row here; this cast throws otherwise, before the type checks
				// below run.
				Row c = new Row((Row)value);
				int ti = c.TemplateIndex;
				// HeaderRow is checked before Row so that a header row gets its two-argument
				// constructor, which carries no selected template index.
				if (value is HeaderRow)
				{
					Type t = typeof(HeaderRow);
					ConstructorInfo ctor = t.GetConstructor(new Type[] { typeof(int), typeof(IList) });
					if (ctor != null)
					{
						// isComplete true marks the constructor arguments as describing the row
						// fully.
						return new InstanceDescriptor(ctor, new object[] { ti, c.StringData }, true);
					}
				}
				else if (value is Row)
				{
					Type t = typeof(Row);
					ConstructorInfo ctor = t.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(IList) });
					if (ctor != null)
					{
						return new InstanceDescriptor(ctor, new object[] { c.TemplateIndex, c.SelectedTemplateIndex, c.StringData }, true);
					}
				}				
			}			
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
