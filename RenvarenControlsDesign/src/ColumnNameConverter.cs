/*
 * Fills the drop-down for a CellSource column name with the names available to the owning
 * AdvancedList. It climbs two Parent levels from the CellSource to the list. If the connector has
 * a command, the names come from a schema-only query on that command. Otherwise they come from the
 * data source's type through PropertyMapping. The values are not exclusive, so any typed name is
 * still accepted.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;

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
            return false;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            IDbCommand cmd = null;
            try
            {
                if (context != null && context.Instance is CellSource)
                {
                    CellSource source = context.Instance as CellSource;
                    AdvancedList advancedList = source.Parent.Parent;
                    // A command takes priority over DataSource. With neither, the empty Mapping
                    // yields no names.
                    cmd = advancedList.DbConnector.Command;
                    object dataSource = advancedList.DataSource;

                    Mapping map = Mapping.Empty;
                    if (cmd != null)
                    {
                        cmd.Connection.Open();
                        // SchemaOnly returns column information only, so the Mapping is built from
                        // the reader's column names.
                        IDataReader rdr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                        map = new Mapping((IDataRecord)rdr);
                        rdr.Close();
                        cmd.Connection.Close();
                    }
                    else if (dataSource != null)
                    {
                        map = new PropertyMapping(dataSource.GetType());
                    }
                    return new StandardValuesCollection(map.Names);
                }
            }
            catch (Exception ex)
            {
                // Errors such as a failed connection are shown in a message box, and the base
                // result is returned below.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the connection if an exception left it open after Open.
                if (cmd != null && cmd.Connection != null && cmd.Connection.State != ConnectionState.Closed)
                {
                    cmd.Connection.Close();
                }
            }

            return base.GetStandardValues(context);
        }
    }
}
