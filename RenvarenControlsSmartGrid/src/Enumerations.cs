/*
 * Declares the grid's enumerations: cell alignment packed into two bit fields, color slots, image
 * placement and vertical alignment.
 */
using System.Windows.Forms;

namespace Renvaren.Controls.SmartGrid {
	/// <summary>
	/// Bits 0-1 hold the horizontal part (0 center, 1 right, 2 left) and bits 2-3 hold the vertical
	/// part (0 middle, 1 bottom, 2 top), so TopRight is 1 | 8 = 9; Default is -1.
	/// </summary>
	public enum Alignment {
		Default			= -1,
		TopLeft			= 2 | (2 << 2),
		MiddleLeft		= 2 | (0 << 2),
		BottomLeft		= 2 | (1 << 2),
		TopCenter		= 0 | (2 << 2),
		MiddleCenter	= 0 | (0 << 2),
		BottomCenter	= 0 | (1 << 2),
		TopRight		= 1 | (2 << 2),
		MiddleRight		= 1 | (0 << 2),
		BottomRight		= 1 | (1 << 2),
	}

	internal enum ColorElements {
		CellBack			= 0,
		CellBackAlt			= 1,
		CellBackSelected	= 2,
		CellBackHeader		= 3,
		CellFore			= 4,
		CellForeAlt			= 5,
		CellForeSelected	= 6,
		CellForeHeader		= 7,
		Background			= 8,
		GridLines			= 9,
		/// <summary>
		/// _Count equals the number of color elements listed above it.
		/// </summary>
		_Count				= 10
	}

	public enum ImagePosition {
		None,
		Left,
		Right,
		Background,
		Foreground
	}

	internal enum VerticalAlignment {
		Top			= 0,
		Middle		= 1,
		Bottom		= 2,
	}

}
