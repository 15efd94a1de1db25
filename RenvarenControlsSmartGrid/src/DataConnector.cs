/*
 * Serves the rows of a command's result forward only: Open executes the command as a reader, each
 * successful MoveNext copies the next row into Current, and Close releases the reader and closes
 * the connection only if Open opened it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// Reads the rows of Command's result forward only, for SmartGrid.LoadData. The connection
	/// is opened when it is closed, and closed again by Close.
	/// </summary>
	public class DataConnector : IDataConnector
	{
		IDbCommand m_command = null;
		IDataReader m_reader = null;
		bool m_bOpenedConnection = false;
		object[] m_current = null;
		Mapping m_mapping = Mapping.Empty;

		[
		Description("The command whose result is loaded."),
		Category("Data"),
		DefaultValue(null)
		]
		public IDbCommand Command
		{
			get { return m_command; }
			set { m_command = value; }
		}

		public bool Open()
		{
			if (m_command == null)
				return false;

			// Remembered so that Close leaves a connection the caller had already opened as it
			// was.
			m_bOpenedConnection = m_command.Connection.State == ConnectionState.Closed;
			if (m_bOpenedConnection)
				m_command.Connection.Open();

			m_reader = m_command.ExecuteReader();
			m_mapping = new Mapping(m_reader);
			return true;
		}

		[Browsable(false)]
		public bool IsOpen
		{
			get { return m_reader != null; }
		}

		public void Close()
		{
			if (m_reader != null)
				m_reader.Close();
			// Afterwards IsOpen is false, Current is null and MoveNext returns false until Open
			// runs again.
			m_reader = null;
			m_current = null;

			if (m_bOpenedConnection)
				m_command.Connection.Close();
			m_bOpenedConnection = false;
		}

		public bool MoveNext()
		{
			if (m_reader == null || !m_reader.Read())
				return false;

			// A new array per row, so a list taken from Current earlier keeps its values.
			m_current = new object[m_reader.FieldCount];
			m_reader.GetValues(m_current);
			return true;
		}

		[Browsable(false)]
		public IList Current
		{
			get { return m_current; }
		}

		[Browsable(false)]
		public Mapping Mapping
		{
			get { return m_mapping; }
		}

		public void Dispose()
		{
			Close();
		}
	}
}
