/*
 * Holds one grid column's width, header text, data binding, image lookup and style names. Every
 * setter that actually changes a value calls OnColumnChanged or OnColumnResized. Those ask the
 * owning SmartGrid to mark a global change, and while Parent is null the new value is only stored.
 * Parent is assigned by ColumnCollection, not by the column itself. During painting, GetImage
 * turns a row value into an ImageList index, and GetStyle picks one of four style names for the
 * cell and lets the grid resolve it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.Controls.SmartGrid.Design;
namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// Help class for SmartGrid.
	/// </summary>
	[TypeConverter(typeof(ColumnConverter))]
	public class Column : IWidth
	{
		//LAYOUT
		private int m_width;
		private string m_HeaderText;
		private string m_DataMember;
		private ImageList m_ImageList = null;
		//BEHAVIOR
		private string m_Style = null;
		private string m_HeaderStyle = null;
		private string m_AlternatingStyle = null;
		private string m_SelectionStyle = null;
		private string m_ImageMember;
		private bool m_bCustomizeCells = false;
		private bool m_bGridLine = true;
		private Alignment m_Alignment = Alignment.TopLeft;
		/// <summary>
		/// Owning grid, set and cleared by ColumnCollection. When it is null, changes notify nobody
		/// and Index returns -1. GetStyle dereferences it, so it needs an attached column.
		/// </summary>
		protected internal SmartGrid Parent = null;

		#region Construction - Dispose - Clone

		public override string ToString()
		{
			return m_HeaderText;
		}

		public Column()
		{
			m_width = SmartGrid.DefaultColumnWidth;
			m_HeaderText = "";
			m_DataMember = "";
			m_ImageMember = "";
		}
		public Column(int width, string headerText, string dataMember)
		{
			m_width = width;
			m_HeaderText = headerText;
			m_DataMember = dataMember;
			m_ImageMember = "";
		}
		public Column(Column column)
		{
			m_width = column.m_width;
			m_HeaderText = column.m_HeaderText;
			m_DataMember = column.m_DataMember;
			m_ImageMember = column.m_ImageMember;

			m_ImageList = column.m_ImageList;

			// These go through the setters, which store only non-empty names into the fresh null
			// fields. Because the new Parent is still null, no grid is notified.
			Style = column.Style;
			HeaderStyle = column.HeaderStyle;
			AlternatingStyle = column.AlternatingStyle;
			SelectionStyle = column.SelectionStyle;

			// ImageList is shared by reference, and Parent is not copied, so the clone is detached.
			m_bCustomizeCells = column.CustomizeCells;
			m_bGridLine = column.m_bGridLine;
			m_Alignment = column.m_Alignment;

		}
		public virtual Column Clone()
		{
			return new Column(this);
		}

		#endregion

		#region Layout

		[	Category("Display"),
		DefaultValue(75)]
		public int Width
		{
			get { return m_width; }
			set
			{
				// Assigning the current width returns early, so it raises no change request.
				if (m_width != value)
				{
					int oldsize = m_width;
					m_width = value;
					OnColumnResized(oldsize, value);
				}
			}
		}

		[	Category("Behavior"),
		DefaultValue(Alignment.TopLeft)]
		public Alignment Alignment
		{
			get { return m_Alignment; }
			set
			{
				// Default is folded into TopLeft, so the column never stores Default. For example,
				// setting Default on a TopLeft column changes nothing and notifies nothing.
				if (value == Alignment.Default) value = Alignment.TopLeft;
				if (value != m_Alignment)
				{
					m_Alignment = value;
					OnColumnChanged();
				}
			}
		}
		[	DefaultValue(""), 
		Category("Display")]
		public string HeaderText
		{
			get { return m_HeaderText; }
			set
			{
				if (m_HeaderText != value)
				{
					m_HeaderText = value;
					OnColumnChanged();
				}
			}
		}
		#endregion

		[	Category("Data"), 
		DefaultValue("")]
		public string DataMember
		{
			get { return m_DataMember; }
			set
			{
				if (m_DataMember != value)
				{
					m_DataMember = value;
					OnColumnChanged();
				}
			}
		}
		[	DefaultValue(""), 
		Category("Images")]
		public string ImageMember
		{
			get { return m_ImageMember; }
			set
			{
				if (m_ImageMember != value)
				{
					m_ImageMember = value;
					OnColumnChanged();
				}
			}
		}
		[	DefaultValue(null),
		Description("ImageList containing images/icons used in column"),
		Category("Images")]
		public ImageList ImageList
		{
			get { return this.m_ImageList; }
			set
			{
				m_ImageList = value;
				OnColumnChanged();
			}
		}

		[	Category("Style"),
		DefaultValue(""),
		TypeConverter(typeof(ColumnStyleConverter))]
		public string Style
		{
			// Empty and unset share one state: the field holds null and the getter reports "". The
			// three style properties below follow the same rule.
			get { return m_Style != null ? m_Style : ""; }
			set
			{
				if (Style != value)
				{
					// Storing "" as null means GetStyle passes null, not "", to the grid for an
					// unset style.
					if (value == "") value = null;

					m_Style = value;

					OnColumnChanged();
				}
			}
		}

		[	Category("Style"),
		DefaultValue(""),
		TypeConverter(typeof(ColumnStyleConverter))]
		public string HeaderStyle
		{
			get { return m_HeaderStyle != null ? m_HeaderStyle : ""; }
			set
			{
				if (HeaderStyle != value)
				{
					if (value == "") value = null;

					m_HeaderStyle = value;

					OnColumnChanged();
				}
			}
		}

		[	Category("Style"),
		DefaultValue(""),
		TypeConverter(typeof(ColumnStyleConverter))]
		public string AlternatingStyle
		{
			get { return m_AlternatingStyle != null ? m_AlternatingStyle : ""; }
			set
			{
				if (AlternatingStyle != value)
				{
					if (value == "") value = null;

					m_AlternatingStyle = value;

					OnColumnChanged();
				}
			}
		}

		[	Category("Style"),
		DefaultValue(""),
		TypeConverter(typeof(ColumnStyleConverter))]
		public string SelectionStyle
		{
			get { return m_SelectionStyle != null ? m_SelectionStyle : ""; }
			set
			{
				if (SelectionStyle != value)
				{
					if (value == "") value = null;

					m_SelectionStyle = value;

					OnColumnChanged();
				}
			}
		}
		[	DefaultValue(false), 
		Description("Column fires CustomizeCells event if set to true"),
		Category("Behavior")]
		public bool CustomizeCells
		{
			get { return m_bCustomizeCells; }
			set
			{
				if (m_bCustomizeCells != value)
				{
					m_bCustomizeCells = value;
					OnColumnChanged();
				}
			}
		}

		[Browsable(false)]
		public int Index
		{
			// The header column has a Parent but is not in the list, so it also reports -1. That
			// matches the collection indexer, which maps negative indexes to it.
			get { return (Parent == null)? -1: Parent.Columns.IndexOf(this); }
		}

		[	DefaultValue(true), 
		Description("If true, the column gridline (on the right) is displayed."),
		Category("Display")]
		public bool GridLine
		{
			get { return m_bGridLine; }
			set
			{
				if (m_bGridLine != value)
				{
					m_bGridLine = value;
					OnColumnChanged();
				}
			}
		}

		#region Paint - public
		internal Image GetImage(Cell cell)
		{
			Image image = null;

			object val = null;
			// A non-empty ImageMember names another row field that holds the image index.
			// Otherwise the column's own cell value is used.
			if(this.m_ImageMember != "")
				val = cell.Row[this.m_ImageMember];
			else
				val = cell.Row[this];
			if (m_ImageList != null)
			{
				try
				{
					// For example, the value 2 with three images gives Images[2], while 3 or -1
					// gives null. A value that Convert.ToInt32 cannot convert throws, the empty
					// catch swallows it, and the result is null. A null value converts to 0 and
					// selects the first image.
					int i = Convert.ToInt32(val);
					if (i >= 0 && i < m_ImageList.Images.Count)
						image = m_ImageList.Images[i];
				}
				catch
				{
				}
			}

			return image;
		}

		internal Style GetStyle( Cell cell )
		{
			// Precedence runs header, then selected, then alternating, then plain, so a selected
			// alternating row uses SelectionStyle. The raw fields are passed, so null stands for
			// an unset style.
			string style;

			//select style
			if (cell.Header)
				style = m_HeaderStyle;
			else if (cell.Selected)
				style = m_SelectionStyle;
			else if (cell.Alternating)
				style = m_AlternatingStyle;
			else
				style = m_Style;

			//return resulting style
			return Parent.GetStyle(style, cell);
		}

		#endregion

		#region IWidth Members

		private void OnColumnResized(int oldSize, int newSize)
		{
			if (Parent != null)
			{
				Parent.SetChangeGlobal();
			}
		}

		private void OnColumnChanged()
		{
			if (Parent != null)
				Parent.SetChangeGlobal();
		}

		/// <summary>
		/// Explicit IWidth implementation that reports the current Width.
		/// </summary>
		int Renvaren.Controls.SmartGrid.IWidth.GetWidth()
		{
			return Width;
		}

		#endregion
	}
}
