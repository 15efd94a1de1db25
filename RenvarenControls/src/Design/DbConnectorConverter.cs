/*
 * Expandable converter for DbConnector that returns the base property descriptors, copied into a
 * new collection when the value is a DbConnector.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.Design
{
	internal class DbConnectorConverter: ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection props = base.GetProperties(context, value, attributes);
			DbConnector c = value as DbConnector;

			if (props != null && c != null)
			{
				// The copy holds the same descriptors in the same order; for any other value, or
				// when props is null, the base result is returned unchanged.
				PropertyDescriptor[] newProps = new PropertyDescriptor[props.Count];
				for (int i = 0; i < props.Count; i++)
				{
					newProps[i] = props[i];
				}
				props = new PropertyDescriptorCollection(newProps);
			}
			return props;
		}
	}
}
