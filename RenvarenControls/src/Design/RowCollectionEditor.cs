/*
 * Collection editor for a list's rows, in which the Add button creates plain Row items.
 */
using System;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace Renvaren.Controls.Design
{
	internal class RowCollectionEditor : CollectionEditor
	{
		public RowCollectionEditor()
			: base(typeof(RowCollection))
		{
		}

		protected override Type CreateCollectionItemType()
		{
			return typeof(Row);
		}
	}
}
