/*
 * Lets the property grid expand a Cell into its properties, and lets code serialization recreate a
 * cell by calling its type's parameterless constructor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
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
				// Returns the cell's full property set, filtered by the attributes the grid passes
				// in.
				return TypeDescriptor.GetProperties(value, attributes);
			}		
			return base.GetProperties(context, value, attributes);
		}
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
			if (destinationType == typeof(InstanceDescriptor) && value is Cell)
			{
				// Uses the runtime type, so a TextCell or LinkCell is emitted with its own
				// constructor; isComplete false leaves the serializer to write the cell's
				// properties afterwards as separate assignments.
				Type t = value.GetType();
				ConstructorInfo ctor = t.GetConstructor(new Type[] {});
				
				if (ctor != null)
				{
					return new InstanceDescriptor(ctor, new object[] { }, false);
				}								
			}
			// A type without a parameterless constructor falls through to the base conversion.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
