/*
 * Declares a single method through which internal types report a width as an integer.
 */
namespace Renvaren.Controls.SmartGrid {
	internal interface IWidth {
		int GetWidth();
	}
}
