/*
 * Collection editor for a row template's cells, whose Add button offers five cell types, including
 * the plain Cell base.
 */
using System;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace Renvaren.Controls.Design
{
	internal class CellTemplateEditor : CollectionEditor
	{
		public CellTemplateEditor()
			: base(typeof(RowTemplate.CellCollection))
		{
		}

		protected override Type[] CreateNewItemTypes()
		{
			return new Type[] { typeof(TextCell), typeof(ImageCell), typeof(LinkCell), typeof(SeparatorCell), typeof(Cell) };
		}
	}
}
