/*
 * Fills the drop-down of column names for a CellSource. It reaches the owning AdvancedList and
 * reads a schema from either the list's database command or its data source's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace Renvaren.Controls.Design
{
	internal class ColumnNameConverter : TypeConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// The list is not exclusive, so a name that is not listed can still be typed.
			return false;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			IDbCommand cmd = null;
			if(context!=null && context.Instance is CellSource)
			{
				try
				{
					CellSource s = (context.Instance as CellSource);
					AdvancedList l = s.Parent.Parent;
					cmd = l.DbConnector.Command;

					object dataSource = l.DataSource;
					Mapping m = Mapping.Empty;

					// The command takes precedence over DataSource; SchemaOnly returns column
					// metadata without reading any rows.
					if (cmd != null)
					{
						cmd.Connection.Open();
						IDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
						m = new Mapping(reader);
						reader.Close();
						cmd.Connection.Close();
					}
					else if (dataSource != null)
					{
						m = new PropertyMapping(dataSource.GetType());
					}
					return new StandardValuesCollection((ICollection)m.Names);
				}
				catch (System.Exception ex)
				{
					// A failure is reported in a message box and the base values are returned
					// instead.
					MessageBox.Show(ex.Message);
				}
				finally
				{
					// Closes the connection if an exception left it open.
					if (cmd != null && cmd.Connection != null && cmd.Connection.State != ConnectionState.Closed)
					{
						cmd.Connection.Close();
					}
				}
			}
			return base.GetStandardValues(context);
		}
	}
}
