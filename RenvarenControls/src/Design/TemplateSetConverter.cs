/*
 * Lets code serialization recreate a template set through its runtime type's parameterless
 * constructor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace Renvaren.Controls.Design
{
	internal class TemplateSetConverter : TypeConverter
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
			if (destinationType == typeof(InstanceDescriptor) && value is TemplateSet)
			{
				Type t = value.GetType();
				ConstructorInfo ctor = t.GetConstructor(new Type[] { });

				if (ctor != null)
				{
					// isComplete false leaves the set's contents to be serialized as later
					// statements; a type without that constructor falls through to the base
					// conversion.
					return new InstanceDescriptor(ctor, new object[] {  }, false);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
