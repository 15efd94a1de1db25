/*
 * Lets code serialization recreate a row template through a parameterless constructor, while the
 * grid shows it as expandable.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace Renvaren.Controls.Design
{
	internal class RowTemplateConverter : ExpandableObjectConverter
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
			if (destinationType == typeof(InstanceDescriptor) && value is RowTemplate)
			{
				Type t = typeof(RowTemplate);
				// The constructor is looked up on RowTemplate itself, not on the value's runtime
				// type; isComplete false means the template's properties are serialized
				// afterwards.
				ConstructorInfo ctor = t.GetConstructor(new Type[] { });

				if (ctor != null)
				{
					return new InstanceDescriptor(ctor, new object[] { }, false);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
