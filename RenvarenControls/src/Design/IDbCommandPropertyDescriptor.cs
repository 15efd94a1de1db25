/*
 * Describes a design-only Command property on AdvancedList whose declared type is supplied by the
 * caller. It reads and writes the list's DbConnector.Command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.Design
{
	internal class IDbCommandPropertyDescriptor: PropertyDescriptor
	{
		private Type m_commandType = null;
		public IDbCommandPropertyDescriptor(Type commandType)
			: base("Command", new Attribute[] { CategoryAttribute.Data, RefreshPropertiesAttribute.All, DesignOnlyAttribute.Yes })
		{
			m_commandType = commandType;			
		}
		public override Type PropertyType
		{
			get { return m_commandType; }
		}

		public override Type ComponentType
		{
			get { return typeof(AdvancedList); }
		}

		public override bool IsReadOnly
		{
			get{ return false;}		
		}

		public override object GetValue(object o)
		{				
			// o must be an AdvancedList; the cast throws for anything else.
			return ((AdvancedList)o).DbConnector.Command;
		}

		public override void SetValue(object o, object value) 
		{   			
			((AdvancedList)o).DbConnector.Command = (IDbCommand)value;
		}

		public override void ResetValue(object o) 
		{
			
		}

		public override bool CanResetValue(object o) 
		{ 
			return false; 
		}

		/// <summary>
		/// Reset does nothing and is reported as unavailable, while the value is always serialized,
		/// even when it is null.
		/// </summary>
		public override bool ShouldSerializeValue(object o) 
		{ 
			return true; 
		}			
	}
}
