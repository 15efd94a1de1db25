/*
 * Wraps the clicked cell in a new CustomCell and hands it to click handlers through a read-only
 * property.
 */
using System;

namespace Renvaren.Controls.SmartGrid {

	public delegate void CellClickHandler(object sender, CellEventArgs e);

	public class CellEventArgs: System.EventArgs {
		Cell	m_Cell;

		internal CellEventArgs(Cell cell) {
			m_Cell = new CustomCell(cell);
		}

		public Cell Cell {
			get { return m_Cell; }
		}
	}
}
