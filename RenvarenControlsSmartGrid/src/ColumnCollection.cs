/*
 * Stores a grid's columns and keeps each column's Parent in step with membership: set on insert or
 * replace, cleared on remove or clear. After each completed change it calls the grid's
 * OnColumnsChanged. It also owns a separate header column, outside the list, reachable through any
 * negative index.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// Collection of column for SmartGrid.
	/// </summary>
	public class ColumnCollection : System.Collections.CollectionBase
	{
		private SmartGrid Parent;
		private Column m_HeaderColumn;

		internal ColumnCollection(SmartGrid parent) 
		{ 
			Parent = parent;

			m_HeaderColumn = new Column(SmartGrid.DefaultRowHeaderWidth, "", "");
			m_HeaderColumn.Parent = parent;
		}

		[Browsable(false)]
		public Column HeaderColumn
		{
			get { return m_HeaderColumn; }
		}

		/// <summary>
		/// Reads InnerList, which runs no CollectionBase hooks. Add, Insert and Remove go through
		/// List so the On* overrides below run.
		/// </summary>
		public int IndexOf(Column column) { return this.InnerList.IndexOf(column); }

		public void Remove(Column column) { this.List.Remove(column); }

		public int Add(Column column) { return this.List.Add(column); }

		public void Insert(int index, Column column) { this.List.Insert(index, column); }
		
		public Column this[int index] 
		{
			// The header column is never in the list, so Count and enumeration skip it.
			get { return (index<0)?m_HeaderColumn:(Column)this.InnerList[index]; }
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			((Column)value).Parent = Parent;
			if (Parent != null)
				Parent.OnColumnsChanged();
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete(index, oldValue, newValue);

			((Column)oldValue).Parent = null;
			((Column)newValue).Parent = Parent;

			if (Parent != null)
				Parent.OnColumnsChanged();
		}

		/// <summary>
		/// The column is detached before base removal, so a removed column stops notifying the
		/// grid.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			((Column)value).Parent = null;
			base.OnRemove(index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			if (Parent != null)
				Parent.OnColumnsChanged();
		}

		protected override void OnClear()
		{
			// Columns are detached before the list is emptied, while they can still be enumerated.
			foreach(Column column in this.InnerList)
				column.Parent = null;

			base.OnClear ();
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			if (Parent != null)
				Parent.OnColumnsChanged();
		}

	}
}
