/*
 * Wraps one record's data with a height and an optional Mapping, and reads and writes cells by
 * position, by name or by Column. Positional access works on any IList. Name access goes through
 * the Mapping's index descriptors when one is present, and otherwise through the data object's
 * TypeDescriptor properties. The header row wraps the grid's column collection, so reads return
 * header texts and writes are ignored. RowCollection stores the rows, answers negative indexes
 * with its header row, and calls the owning grid after each change made through its List.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace Renvaren.Controls.SmartGrid
{
	[TypeConverter(typeof(Renvaren.Controls.SmartGrid.Design.RowConverter))]
	public class Row : IWidth
	{
		/// <summary>
		/// Binds an arbitrary object that is read by property names through TypeDescriptor, since
		/// no Mapping is given.
		/// </summary>
		public static Row BindTo(object data)
		{
			return new Row(SmartGrid.DefaultRowHeight, data, null);
		}
		
		int m_height;
		object m_data;
		Mapping m_map;

		public Row() : this((IList)null)
		{
		}

		public Row(int height, IList list) : this(height, list, null)
		{
		}

		internal Row(int height, object data, Mapping map)
		{
			m_height = height;
			m_data = data;
			m_map = map;
		}

		public Row(int count) : this(SmartGrid.DefaultRowHeight, new object[count], null)
		{
		}

		public Row(IList list) : this(SmartGrid.DefaultRowHeight, list, null)
		{
		}

		public Row(IList list, Mapping map) : this(SmartGrid.DefaultRowHeight, list, map)
		{
		}

		/// <summary>
		/// Allocates one empty slot per mapped field, so names resolve to indexes inside this new
		/// array.
		/// </summary>
		public Row(Mapping map) : this(SmartGrid.DefaultRowHeight, new object[map.FieldCount], map)
		{
		}

		public string[] StringData
		{
			// string[] data is returned as is, no data gives an empty array, and any other data
			// gives null.
			get { return m_data is string[]? ((string[])m_data): (m_data == null? new string[0]: null); }
			set { m_data = value; }
		}

		public int Height
		{
			get { return m_height; }
			set { m_height = value; }
		}

        [Browsable(false)]
		public bool IsHeader
		{
            get { return m_data is ColumnCollection; }
		}

		public object this[int index]
		{
			get
			{
				// Out-of-range indexes and non-list data read as null, and writes to them are
				// ignored instead of throwing.
				if (m_data is IList && 0 <= index && index < ((IList)m_data).Count)
					return ((IList)m_data)[index];
				return null;
			}
			set
			{
				if (m_data is IList && 0 <= index && index < ((IList)m_data).Count)
					((IList)m_data)[index] = value;
			}
		}

		public object this[string name]
		{
			get
			{
				// A Mapping takes precedence over the data's own properties; an unknown name reads
				// as null and is ignored on write.
				PropertyDescriptorCollection pdc = null;
				PropertyDescriptor col = null;

				if (m_map != null)
				{
					pdc = m_map.GetPropertyDescriptors();
				}
				else if( m_data != null )
				{
					pdc = TypeDescriptor.GetProperties(m_data);
				}

				if (pdc != null)
				{
					col = pdc[name];
				}
				return col != null? col.GetValue(m_data): null;
			}
			set
			{
				PropertyDescriptorCollection pdc = null;
				PropertyDescriptor col = null;

				if (m_map != null)
				{
					pdc = m_map.GetPropertyDescriptors();
				}
				else if( m_data != null )
				{
					pdc = TypeDescriptor.GetProperties(m_data);
				}

				if (pdc != null)
				{
					col = pdc[name];
				}
				if (col != null)
				{
					col.SetValue(m_data, value);
				}
			}
		}

		public object this[Column column]
		{
			get
			{
				if (m_data == null)
					return null;
				if (m_data is ColumnCollection)
					return column.HeaderText;			
				// A column with an empty DataMember is read by its position, and otherwise by
				// name.
				if (column.DataMember == "")
					return this[column.Index];	
				return this[column.DataMember];
			}
			set
			{
				// The header row's data is the column collection itself, and is not written.
				if (m_data is ColumnCollection)
					return;
				if (column.DataMember == "")
					this[column.Index] = value;
				else
					this[column.DataMember] = value;
			
			}
		}

		int IWidth.GetWidth()
		{
			// IWidth reports the row's height.
			return m_height;
		}
	}

	public class RowCollection : CollectionBase
	{
		private SmartGrid Parent = null;
		/// <summary>
		/// The header row wraps the grid's Columns and is not added to the list, so Count and
		/// IndexOf leave it out.
		/// </summary>
		private Row m_HeaderRow = null;

		internal RowCollection(SmartGrid parent)
		{
			this.Parent = parent;
			this.m_HeaderRow = new Row(parent.Columns);
			this.m_HeaderRow.Height = SmartGrid.DefaultColumnHeaderHeight;
		}

		[Browsable(false)]
		public Row HeaderRow
		{
			get { return m_HeaderRow; }
		}

		/// <summary>
		/// Height changes made here notify the grid through SetChangeGlobal; setting Row.Height
		/// directly does not.
		/// </summary>
		public void SetHeight(int index, int height)
		{
			Row r = base.InnerList[index] as Row;
			r.Height = height;
			this.Parent.SetChangeGlobal();
		}

		public void SetHeight(int height)
		{
			foreach( Row r in base.InnerList)
			{
				r.Height = height;
			}
			this.Parent.SetChangeGlobal();
		}

		public int Add(Row row)
		{
			// Going through List rather than InnerList makes CollectionBase run the On...Complete
			// hooks below, which tell the grid the rows changed.
			return base.List.Add(row);
		}

		public void Remove(Row row)
		{
			base.List.Remove(row);
		}

		public Row this[int index]
		{
			get
			{
				// Any negative index returns the header row, so callers can treat the header as
				// row -1.
				if (index < 0)
					return this.m_HeaderRow;
				return (Row)base.InnerList[index]; 
			}
			set { base.List[index] = value; }
		}

		public int IndexOf(Row row)
		{
			return base.InnerList.IndexOf(row);
		}

		public void Insert(int index,Row row)
		{
			base.List.Insert(index,row);
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			Parent.OnRowsChanged();
		}
 
		protected override void OnInsertComplete(int index, Object value)
		{
			base.OnInsertComplete(index, value);
			Parent.OnRowsChanged();
		}
 
		protected override void OnRemoveComplete(int index, Object value)
		{
			base.OnRemoveComplete(index, value);
 			Parent.OnRowsChanged();
		}
 
		protected override void OnSetComplete(int index, Object oldValue, Object newValue)
		{
			base.OnSetComplete(index, oldValue, newValue);
			Parent.OnRowsChanged();
		}
	}
}
