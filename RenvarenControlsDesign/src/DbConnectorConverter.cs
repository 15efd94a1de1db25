/*
 * Supports the property grid around a list's database connector. DbConnectorConverter makes the
 * connector expandable and returns its properties in a fresh collection. CommandConverter offers
 * as drop-down values every IDbCommand that the design host's reference service returns.
 * IDbCommandPropertyDescriptor exposes a Command property on AdvancedList that reads and writes
 * DbConnector.Command.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Data;


namespace Renvaren.Controls.Design
{
    /// <summary>
    /// DbConnector type converter.
    /// </summary>
	internal class DbConnectorConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
            PropertyDescriptorCollection pdc = base.GetProperties(context, value, attributes);
            DbConnector dbcon = value as DbConnector;
            if (pdc != null && dbcon != null)
            {
                // Copying into a new PropertyDescriptorCollection gives one that is not read-only,
                // unlike collections that TypeDescriptor can return.
                PropertyDescriptor[] arr = new PropertyDescriptor[pdc.Count];
                pdc.CopyTo(arr, 0);
                pdc = new PropertyDescriptorCollection(arr);
            }
			return pdc;
		}
	}

    /// <summary>
    /// A type converter for Command that populates the combo box inside the editor.
    /// </summary>
    internal class CommandConverter : ExpandableObjectConverter
    {
        internal CommandConverter()
        {
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // This dereferences context without a check. Without a reference service, the base
            // values are returned.
            IReferenceService rs = (IReferenceService)context.GetService(typeof(IReferenceService));
            if (rs != null)
            {
                // Every IDbCommand the reference service finds becomes a choice. For example, two
                // command components in the designer give a two-entry list.
                object[] a = rs.GetReferences(typeof(IDbCommand));
                return new StandardValuesCollection(a);
            }
            return base.GetStandardValues(context);
        }
    }

    /// <summary>
    /// A property descriptor that exposes the Command of the list's DbConnector.
    /// </summary>
    internal class IDbCommandPropertyDescriptor : PropertyDescriptor
    {
        private Type m_commandType;

        /// <summary>
        /// commandType becomes PropertyType, so the grid uses converters and editors for that
        /// concrete command type. The attributes place the property in Data, refresh all properties
        /// after a change, and mark it design-only.
        /// </summary>
        public IDbCommandPropertyDescriptor(Type commandType)
            : base("Command", new Attribute[]{CategoryAttribute.Data, RefreshPropertiesAttribute.All, DesignOnlyAttribute.Yes})
        {
            m_commandType = commandType;
        }

        public override Type PropertyType { get { return m_commandType; } }
        public override Type ComponentType { get { return typeof(AdvancedList); } }
        public override bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Both accessors cast the component to AdvancedList and go through its DbConnector, so the
        /// component must be an AdvancedList with a connector.
        /// </summary>
        public override object GetValue(object o) { return ((AdvancedList)o).DbConnector.Command; }
        public override void SetValue(object o, object value) { ((AdvancedList)o).DbConnector.Command = (IDbCommand)value; }
        /// <summary>
        /// No reset is offered. ShouldSerializeValue always returns true, so the value is always
        /// treated as differing from its default.
        /// </summary>
        public override void ResetValue(object o) { }
        public override bool CanResetValue(object o) { return false; }
        public override bool ShouldSerializeValue(object o) { return true; }
    }
}
