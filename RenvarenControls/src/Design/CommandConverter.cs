/*
 * Expandable converter whose drop-down lists every IDbCommand component the design host can
 * reference, so a command on the form can be picked.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Data;

namespace Renvaren.Controls.Design
{
	internal class CommandConverter : ExpandableObjectConverter
	{
		internal CommandConverter() : base() { }

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true; 
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Without a reference service, the base converter's values are returned instead.
			IReferenceService rs = (IReferenceService)context.GetService(typeof(IReferenceService));
			if (rs != null)
			{
				object[] references = rs.GetReferences(typeof(IDbCommand));
				return new StandardValuesCollection(references);
			}
			return base.GetStandardValues(context);
		}

	}

}
