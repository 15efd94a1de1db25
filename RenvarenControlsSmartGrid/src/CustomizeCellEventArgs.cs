/*
 * Wraps a cell in a new CustomCell for customize handlers, which may swap in another cell through
 * the settable Cell property.
 */
using System;

namespace Renvaren.Controls.SmartGrid {

	public delegate void CustomizeCellHandler(object sender, CustomizeCellEventArgs e);

	public class CustomizeCellEventArgs: EventArgs {
		Cell m_Cell;

		internal CustomizeCellEventArgs(Cell cell) {
			m_Cell = new CustomCell(cell);
		}

		public Cell Cell {
			get { return m_Cell; }
			set { m_Cell = value; }
		}
	}
}
