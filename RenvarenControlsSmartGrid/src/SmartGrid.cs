/*
 * Implements a Windows Forms grid control that draws its columns, rows and cells into an
 * off-screen bitmap and copies that bitmap to the screen on each paint. Rows come either from a
 * DataConnector, read in chunks sized to the control's height, or from a bound list through a
 * CurrencyManager. The column, row, cell and style collections hold the layout, and the cell
 * collection computes metrics, hit-tests and draws. A small draw-state machine, moved by
 * SetChangeGlobal, SetChangeLocal and SetChangeScroll, decides whether the next paint must
 * recompute metrics through Validate or only redraw. Settings, named styles, columns and image
 * lists can be saved to and loaded from XML through a Conversion helper that exists only while a
 * save or load runs.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// OnPaintBackground is overridden to do nothing, so the blitted buffer is the only thing
	/// painted and the control does not flicker between erase and draw.
	/// </summary>
	[Designer(typeof(Renvaren.Controls.SmartGrid.Design.SmartGridDesigner))]
	[Description("Renvaren SmartGrid Control")]
	public class SmartGrid : Control
	{
		public const int DefaultScrollWidth = 12;
		public const int DefaultColumnHeaderHeight = 20;
		/// <summary>
		/// Also serves as the DefaultValue of RowHeaderWidth, so the designer and SaveProperties
		/// treat this width as the default.
		/// </summary>
		public const int DefaultRowHeaderWidth = 12;
		/// <summary>
		/// Static, so it is shared by every grid in the process; while false, OnKeyDown ignores
		/// arrow keys and Enter even though IsInputKey still claims them.
		/// </summary>
		public static bool KeyNavigation = false;

		/// <summary>
		/// Shared by all instances; the constructor builds the default header style's bold font
		/// from this font's name and size.
		/// </summary>
		static Font s_DefaultFont	= new Font("Tahoma", 8, FontStyle.Regular);

		/// <summary>
		/// Static and writable, so changing it affects every grid: generated columns take this
		/// width, and ScrollHUpdate uses it to estimate how many columns fit in a page.
		/// </summary>
		public static int DefaultColumnWidth = 75;
		/// <summary>
		/// Used as the height of data-bound rows and by ScrollVUpdate to estimate how many rows fit
		/// in a page.
		/// </summary>
		public static int DefaultRowHeight = 16;

		/// <summary>
		/// One brush and one pen are shared and recoloured on every GetBrush or GetPen call, so a
		/// returned object must be used before the next call changes its colour.
		/// </summary>
		static SolidBrush s_Brush;
		static Pen s_Pen;

		/// <summary>
		/// The composed grid image that OnPaint copies to the screen; UpdateDoubleBuffering creates
		/// it lazily and recreates it on resize.
		/// </summary>
		Bitmap m_bmpBuffer;
		Graphics m_grBuffer;

		/// <summary>
		/// Created, sized and disposed together with the main buffer in UpdateDoubleBuffering.
		/// </summary>
		Bitmap m_bmpTmp;
		Graphics m_grTmp;

		/// <summary>
		/// Empty means metrics must be recomputed by m_colCells.Create; Valid means the buffer
		/// matches the grid; Scrolled means scroll offsets have built up since the last draw;
		/// Changed means the metrics are current but the buffer must be redrawn.
		/// </summary>
		enum DrawState
		{
			Empty = -1,
			Valid = 0,
			Scrolled = 1,
			Changed = 2
		}
		DrawState m_drawState;
		/// <summary>
		/// Net scroll, in rows and columns, since the last validation; SetChangeScroll adds to
		/// these and Validate resets them to zero.
		/// </summary>
		int m_scrollDifV = 0;
		int m_scrollDifH = 0;

		DataConnector m_dbConnector;

		HScrollBar m_hScrollBar;
		VScrollBar m_vScrollBar;
		/// <summary>
		/// Thickness in pixels of the vertical and horizontal scroll bars, used when the bars'
		/// bounds are set.
		/// </summary>
		int m_iScrollWidth;
		int m_iScrollHeight;

		/// <summary>
		/// Leading columns and rows that stay fixed while the rest scroll; scroll positions count
		/// only the rows and columns after them.
		/// </summary>
		int m_cDockedCols;
		int m_cDockedRows;

		ColumnCollection m_colColumns;
		RowCollection m_colRows;
		CellCollection m_colCells;
		StyleCollection m_colStyles;

		bool m_bGridLines;
		bool m_border;

		bool m_bAllowResize;

		bool m_bFullRowSelect;

		Style m_DefaultStyle;
		Style m_DefaultHeaderStyle;

		/// <summary>
		/// Field mapping taken from the connector when it was last opened; every connector row is
		/// built with it, and LoadData reads its Names to generate columns.
		/// </summary>
		Mapping m_mapLast = null;

		bool m_bDelayLoad = false;
		/// <summary>
		/// Read by LoadData's chunk condition; with -1, that condition is true for any row count,
		/// so the delay flag passed to LoadDataChunk equals DelayLoad.
		/// </summary>
		int m_iInsertIndex = -1;
		
		bool m_bColumnHeadersVisible;
		bool m_bRowHeadersVisible;

		/// <summary>
		/// -1 means nothing is active; ActivateCell writes both, and SelectedCell indexes the cell
		/// collection with them.
		/// </summary>
		int m_activeRowIndex = -1;
		int m_activeColumnIndex = -1;

		public event EventHandler Scroll;
		/// <summary>
		/// Raised through RaiseCustomizeCell; handlers may replace the cell in the event args, and
		/// the caller receives whatever cell the args hold afterwards.
		/// </summary>
		public event CustomizeCellHandler CustomizeCell;
		public event CellClickHandler CellClick;
		public event CellClickHandler HeaderClick;

		/// <summary>
		/// Runs once, before the first instance is created or a static member is used, and shows a
		/// modal message box that blocks until the user closes it.
		/// </summary>
		static SmartGrid()
		{
			System.Windows.Forms.MessageBox.Show("This is the evaluation version of the Renvaren SmartGrid control.\r\n\r\n" + 
				"Use of this control is limited to evaluation purposes.\r\n\r\n" + 
				"To buy, visit \r\nhttp://www.gridvendor.example/developer\r\n\r\n" + 
				"Copyright (c) 2005 Renvaren",
				"Evaluation version");
		}

		public static new Font DefaultFont
		{
			get { return s_DefaultFont; }
		}

		/// <summary>
		/// Recolours and returns the single shared brush, creating it on first use; callers must
		/// not dispose it or hold it across another GetBrush call.
		/// </summary>
		internal static Brush GetBrush(Color c)
		{
			if (s_Brush == null)
				s_Brush = new SolidBrush(c);
			s_Brush.Color = c;
			return s_Brush;
		}

		/// <summary>
		/// Same sharing rule as GetBrush, applied to the single static pen.
		/// </summary>
		internal static Pen GetPen(Color c)
		{
			if (s_Pen == null)
				s_Pen = new Pen(c);
			s_Pen.Color = c;
			return s_Pen;
		}

		public SmartGrid() : base()
		{
			// mark the buffers as inactive - we cannot work without it
			m_bmpBuffer = null;
			m_grBuffer = null;

			// mark the buffers as inactive - we cannot work without it
			m_bmpTmp = null;
			m_grTmp = null;

			// no state -> recalculate the metrics (even if someone else invalidated the display)
			m_drawState = DrawState.Empty;

			m_scrollDifV = 0;
			m_scrollDifH = 0;

			m_hScrollBar = null;
			m_vScrollBar = null;

			m_iScrollWidth = DefaultScrollWidth;
			m_iScrollHeight = DefaultScrollWidth;

			m_cDockedCols = 0;
			m_cDockedRows = 0;

			m_colColumns = new ColumnCollection(this);
			m_colRows = new RowCollection(this);
			m_colCells = new CellCollection(this);
			m_colStyles = new StyleCollection(this);

			m_bGridLines = true;
			m_border = true;
			m_bAllowResize = true;
			m_bFullRowSelect = false;
			m_dbConnector = new DataConnector();

			// Colours live in one array indexed by ColorElements, sized by its _Count member; the
			// colour properties below and GetColor read and write its slots.
			m_Colors = new Color[(int)ColorElements._Count];
			m_Colors[(int)ColorElements.CellBack] = SystemColors.Window;
			m_Colors[(int)ColorElements.CellBackAlt] = SystemColors.Window;
			m_Colors[(int)ColorElements.CellBackSelected] = SystemColors.Highlight;
			m_Colors[(int)ColorElements.CellBackHeader] = SystemColors.Control;

			m_Colors[(int)ColorElements.CellFore] = SystemColors.WindowText;
			m_Colors[(int)ColorElements.CellForeAlt] = SystemColors.WindowText;
			m_Colors[(int)ColorElements.CellForeHeader] = SystemColors.ControlText;
			m_Colors[(int)ColorElements.CellForeSelected] = SystemColors.HighlightText;

			m_Colors[(int)ColorElements.Background] = SystemColors.AppWorkspace;
			m_Colors[(int)ColorElements.GridLines] = Color.Gray;

			m_DefaultStyle = new Style();
			m_DefaultHeaderStyle = new Style();
			// The header style differs from the default style only in using a bold version of the
			// static default font.
			m_DefaultHeaderStyle.Font = new Font(DefaultFont.Name, DefaultFont.Size, FontStyle.Bold);

			// Any change to either default style forces a full recalculation and repaint through
			// OnStyleChanged.
			m_DefaultStyle.Changed += new EventHandler(OnStyleChanged);
			m_DefaultHeaderStyle.Changed += new EventHandler(OnStyleChanged);

			m_bColumnHeadersVisible = true;
			m_bRowHeadersVisible = false;
		}

		[
		Description("The width of the rowheader column."),
		Category("Display"),
		DefaultValue(DefaultRowHeaderWidth)
		]
		public int RowHeaderWidth
		{
			// Stored on the header column, not on the grid, so the width moves together with that
			// column.
			get { return Columns.HeaderColumn.Width; }
			set { Columns.HeaderColumn.Width = value; }
		}

		[
		Description("The height of the columnheader row."),
		Category("Display"),
		DefaultValue(DefaultColumnHeaderHeight)
		]
		public int ColumnHeaderHeight
		{
			get { return Rows.HeaderRow.Height; }
			set 
			{ 
				// The header row height changes the grid layout, so metrics are recomputed before
				// the next paint.
				Rows.HeaderRow.Height = value; 
				SetChangeGlobal();
			}
		}

		[
		Description("DataConnector which is used to load the data from the SqlCe database."),
		Category("Data"),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public DataConnector DbConnector
		{
			get { return m_dbConnector; }
		}

		[
		Description("Number of columns that are not scrolled."),
		Category("Behavior"),
		DefaultValue(0)
		]
		public int DockedColumns
		{
			get { return m_cDockedCols; }
			set
			{
				// Negative counts are clamped to zero; an unchanged value does nothing.
				if (value < 0)
					value = 0;

				if (m_cDockedCols != value)
				{
					m_cDockedCols = value;
					// Recomputes the horizontal bar's range against the new docked count, keeping
					// the current position where it still fits, then forces a full relayout.
					ScrollHUpdate(ScrollHPos);
					SetChangeGlobal();
				}
			}
		}

		[
		Description("Number of rows that are not scrolled."),
		Category("Behavior"),
		DefaultValue(0)
		]
		public int DockedRows
		{
			get { return m_cDockedRows; }
			set
			{
				if (value < 0)
					value = 0;

				if (m_cDockedRows != value)
				{
					m_cDockedRows = value;
					// Same order as DockedColumns: the bar range is corrected first, then a full
					// recalculation is scheduled.
					ScrollVUpdate(ScrollVPos);
					SetChangeGlobal();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public StyleCollection Styles
		{
			get { return m_colStyles; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ColumnCollection Columns
		{
			get { return m_colColumns; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public RowCollection Rows
		{
			get { return m_colRows; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public CellCollection Cells
		{
			get { return m_colCells; }
		}

		[
		Description("If true, the header row with column names is displayed."),
		Category("Display")]
		[DefaultValue(true)]
		public bool ColumnHeadersVisible
		{
			get { return m_bColumnHeadersVisible; }
			set 
			{ 
				if (m_bColumnHeadersVisible != value)
				{
					m_bColumnHeadersVisible = value; 
					SetChangeGlobal();
				}
			}
		}

		[
		Description("If true, the header row with column names is displayed."),
		Category("Display")]
		[DefaultValue(true)]
		public bool GridLines
		{
			get { return m_bGridLines; }
			set 
			{ 
				if (m_bGridLines != value)
				{
					m_bGridLines = value; 
					SetChangeGlobal();
				}
			}
		}
		
		[
		Description("If true, the header row with column names is displayed."),
		Category("Behavior")]
		[DefaultValue(true)]
		public bool AllowResize
		{
			get { return m_bAllowResize; }
			set 
			{ 
				// Read only by OnMouseDown when a press begins, so no redraw is needed here.
				m_bAllowResize = value; 
			}
		}
		
		[
		Description("Default font for normal, alternating and selected cells."),
		Category("Appearance"),
		DefaultValue(typeof(Font), "Tahoma, 8pt")
		]
		public override Font Font
		{
			// Stored in the default cell style rather than in the base Control font, so the base
			// Control font is not changed by this setter.
			get { return m_DefaultStyle.Font; }
			set 
			{ 
				if (m_DefaultStyle.Font != value)
				{
					m_DefaultStyle.Font = value; 
					SetChangeGlobal();
				}
			}
		}

		[
		Description("Default font for header cells."),
		Category("Appearance"),
		DefaultValue(typeof(Font), "Tahoma, 8pt, style=Bold")
		]
		public Font HeaderFont
		{
			get { return m_DefaultHeaderStyle.Font; }
			set 
			{ 
				if (m_DefaultHeaderStyle.Font != value)
				{
					m_DefaultHeaderStyle.Font = value; 
					SetChangeGlobal();
				}
			}
		}

		[
		Description("If true, the row headers are displayed."),
		Category("Display")]
		[DefaultValue(false)]
		public bool RowHeadersVisible
		{
			get { return m_bRowHeadersVisible; }
			set 
			{ 
				if (m_bRowHeadersVisible != value)
				{
					m_bRowHeadersVisible = value; 
					SetChangeGlobal();
				}
			}
		}

		[
		Description("If true, the cotrol has border."),
		Category("Appearance"),
		DefaultValue(true)
		]
		public bool Border
		{
			get { return m_border; }
			set 
			{ 
				if (value != m_border) 
				{ 
					m_border = value; 
					SetChangeGlobal();
				}
			}
		}

		[
		Description("If true, always selects full row."),
		Category("Behavior"),
		DefaultValue(false)
		]
		public bool FullRowSelect
		{
			get { return m_bFullRowSelect; }
			// Forces a full recalculation because the selection painting covers different cells.
			set { if (value != m_bFullRowSelect) { m_bFullRowSelect = value; SetChangeGlobal();} }
		}

		[
		Description("Default background color of alternating rows."),
		Category("Colors"),
		DefaultValue(typeof(Color), "Window")
		]
		public Color AlternatingBackColor
		{
			get { return m_Colors[(int)ColorElements.CellBackAlt]; }
			// Every colour property follows this pattern: compare with its slot in m_Colors, store
			// the new value and force a full redraw; GetColor exposes the same slots by index.
			set { if (m_Colors[(int)ColorElements.CellBackAlt] != value) { m_Colors[(int)ColorElements.CellBackAlt] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Default background color of rows."),
		Category("Colors"),
		DefaultValue(typeof(Color), "Window")
		]
		public Color BackColor
		{
			get { return m_Colors[(int)ColorElements.CellBack]; }
			set { if (m_Colors[(int)ColorElements.CellBack] != value) { m_Colors[(int)ColorElements.CellBack] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Background color of the header."),
		Category("Colors"),
		DefaultValue(typeof(Color), "Control")
		]
		public Color HeaderBackColor
		{
			get { return m_Colors[(int)ColorElements.CellBackHeader]; }
			set { if (m_Colors[(int)ColorElements.CellBackHeader] != value) { m_Colors[(int)ColorElements.CellBackHeader] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Background color of the selected row/cell."),
		Category("Colors"),
		DefaultValue(typeof(Color), "Highlight")
		]
		public Color SelectionBackColor
		{
			get { return m_Colors[(int)ColorElements.CellBackSelected]; }
			set { if (m_Colors[(int)ColorElements.CellBackSelected] != value) { m_Colors[(int)ColorElements.CellBackSelected] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Default background color of alternating rows."),
		Category("Colors"),
		DefaultValue(typeof(Color), "WindowText")
		]
		public Color AlternatingForeColor
		{
			get { return m_Colors[(int)ColorElements.CellForeAlt]; }
			set { if (m_Colors[(int)ColorElements.CellForeAlt] != value) { m_Colors[(int)ColorElements.CellForeAlt] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Default background color of rows."),
		Category("Colors"),
		DefaultValue(typeof(Color), "WindowText")
		]
		public Color ForeColor
		{
			get { return m_Colors[(int)ColorElements.CellFore]; }
			set { if (m_Colors[(int)ColorElements.CellFore]!= value) { m_Colors[(int)ColorElements.CellFore] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Background color of the header."),
		Category("Colors"),
		DefaultValue(typeof(Color), "ControlText")
		]
		public Color HeaderForeColor
		{
			get { return m_Colors[(int)ColorElements.CellForeHeader]; }
			set { if (m_Colors[(int)ColorElements.CellForeHeader] != value) { m_Colors[(int)ColorElements.CellForeHeader] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Background color of the selected row/cell."),
		Category("Colors"),
		DefaultValue(typeof(Color), "HighlightText")
		]
		public Color SelectionForeColor
		{
			get { return m_Colors[(int)ColorElements.CellForeSelected]; }
			set { if (m_Colors[(int)ColorElements.CellForeSelected] != value) { m_Colors[(int)ColorElements.CellForeSelected] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Indicates background color of SmartGrid control."),
		Category("Colors"),
		DefaultValue(typeof(Color), "AppWorkspace")
		]
		public Color BackgroundColor
		{
			get { return m_Colors[(int)ColorElements.Background]; }
			set { if (m_Colors[(int)ColorElements.Background] != value) { m_Colors[(int)ColorElements.Background] = value; SetChangeGlobal(); }  }
		}

		[
		Description("Color of the gridlines."),
		Category("Colors"),
		DefaultValue(typeof(Color), "Gray")
		]
		public Color GridLineColor
		{
			get { return m_Colors[(int)ColorElements.GridLines]; }
			set { if (m_Colors[(int)ColorElements.GridLines] != value) { m_Colors[(int)ColorElements.GridLines] = value; SetChangeGlobal(); }  }
		}

		/// Clear all rows, and if loaded from SQLCE, load them again.
		public void Reload()
		{
			// Passing false keeps the current columns and generates none.
			LoadData(false);
		}

		/// Refresh the grid and if loaded from SQLCE, load it from the file. 
		/// If bCreateColumns is specified, automatically generate the columns with <br>
		/// the same names as the fields in the SQLCE table, all columns will have DefaultColumnWidth.
		public void LoadData(bool bCreateColumns)
		{
			// Rows are cleared before the connector is opened, so a failed open leaves the grid
			// with no rows and its columns unchanged.
			m_colRows.Clear();
			bool bOpen;
			try
			{
				CloseConnector();
			
				// Any open connection is closed first, so each load starts from a freshly opened
				// reader.
				bOpen = m_dbConnector.Open();
				if (!bOpen)
					return;

				m_mapLast = m_dbConnector.Mapping;
		
				m_iInsertIndex = -1;
				// LoadDataChunk returns true when the reader is exhausted, so the connector is
				// closed; when it stops early, a second chunk is read at once, so a delayed load
				// brings in roughly two control heights of rows before returning.
				if (LoadDataChunk(DelayLoad && m_iInsertIndex <= m_colRows.Count))
				{
					CloseConnector();
				}
				else
				{
					// If this chunk also stops early, the connector stays open, and OnPaint or
					// turning DelayLoad off reads the remaining rows later.
					if (LoadDataChunk(DelayLoad && m_iInsertIndex <= m_colRows.Count))
					{
						CloseConnector();
					}
				}
			}
			catch (Exception ex)
			{
				// The connector is closed before the exception is passed on, so a failed load
				// never leaves it open.
				CloseConnector();
				throw ex;
			}

			// Columns are appended after loading without clearing the existing ones, one per
			// mapped field name, each using the name as both header and field.
			if (bCreateColumns)
				foreach(string item in m_mapLast.Names)
					m_colColumns.Add(new Column(DefaultColumnWidth, item, item));
		}

		public void CloseConnector()
		{
			// Does nothing when the connector is not open, so it can be called at any point.
			if (!m_dbConnector.IsOpen)
				return;

			m_dbConnector.Close();
		}

		[
		Category("Data"),
		DefaultValue(false)
		]
		public bool DelayLoad
		{
			get { return m_bDelayLoad; }
			set 
			{ 
				if (m_bDelayLoad != value)
				{
					m_bDelayLoad = value;
					// Turning delayed loading off while a reader is still open pulls every
					// remaining row at once; load errors are ignored and the connector is closed
					// in every case.
					if ((m_bDelayLoad == false) && m_dbConnector.IsOpen)
					{
						try
						{
							try
							{
								LoadDataChunk(false);
							}
							catch
							{
							}
						}
						finally
						{
							CloseConnector();
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts with a budget equal to the control height in pixels and subtracts each new row's
		/// height. With bDelay it stops after the row that drives the budget below zero and returns
		/// false; it returns true only when MoveNext reports no more rows. Example: height 100 with
		/// 16-pixel rows gives 6 rows at 4 pixels left, and the 7th row reaches -12, so loading
		/// stops after 7 rows.
		/// </summary>
		private bool LoadDataChunk(bool bDelay)
		{
			int height = this.Height;
			while (m_dbConnector.MoveNext())
			{
				Row item = new Row(m_dbConnector.Current, m_mapLast);
				m_colRows.Add(item);
				height -= item.Height;
				if (bDelay && (height < 0))
					return false;
			}
			return true;
		}

		/// <summary>
		/// A named style is looked up first; when the name is null or the lookup yields null,
		/// header cells fall back to the default header style and all other cells to the default
		/// style.
		/// </summary>
		internal Style GetStyle(string name, Cell cell)
		{
			Style ret = null;
			if (name != null)
				ret = m_colStyles[name];
			if (ret == null)
			{
				if (cell.Header)
					ret = m_DefaultHeaderStyle;
				else
					ret = m_DefaultStyle;
			}
			return ret;
		}

		internal Cell RaiseCustomizeCell(Cell cell)
		{
			// The same args object is passed to every handler, so later handlers see any cell
			// replaced by earlier ones.
			CustomizeCellEventArgs args = new CustomizeCellEventArgs(cell);
			if (CustomizeCell != null)
				CustomizeCell(this, args);
			return args.Cell;
		}

		private void RaiseCellClick(CellClickHandler handler, Cell cell)
		{
			if (handler != null)
				handler(this, new CellEventArgs(cell));
		}

		Color[] m_Colors;

		internal Color GetColor(int colorIndex)
		{
			return m_Colors[colorIndex];
		}

		[Browsable(false)]
		public Cell SelectedCell
		{
			// Indexes with the active indices, which are -1 when nothing is active; OnKeyDown
			// tests the result for null before using it.
			get { return m_colCells[m_activeRowIndex, m_activeColumnIndex]; }
		}

		[Browsable(false)]
		public int ActiveRowIndex
		{
			get {return m_activeRowIndex;}
			// Both index setters go through ActivateCell, so they scroll the cell into view and
			// raise SelectionChanged exactly as a click does.
			set { ActivateCell(value, m_activeColumnIndex); }
		}

		[Browsable(false)]
		public int ActiveColumnIndex
		{
			get { return m_activeColumnIndex; }
			set { ActivateCell(m_activeRowIndex, value); }
		}

		public event EventHandler SelectionChanged;

		internal void RaiseSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// A null cell maps to (-1, -1), which clears the active cell.
		/// </summary>
		private void ActivateCell(Cell cell)
		{
			if (cell != null)
				ActivateCell(cell.RowIndex, cell.ColumnIndex);
			else
				ActivateCell(-1, -1);
		}
		
		public void ActivateCell(int rowIndex, int columnIndex)
		{
			// The new indices are stored before ActiveCellChanged is asked; they stay stored even
			// when it returns false, and only a true result scrolls, syncs the binding position
			// and raises SelectionChanged.
			int oldRowIndex = m_activeRowIndex;
			int oldColumnIndex = m_activeColumnIndex;

			m_activeRowIndex = rowIndex;
			m_activeColumnIndex = columnIndex;
			
			if (m_activeColumnIndex != oldColumnIndex || m_activeRowIndex != oldRowIndex)
			{
				if (m_colCells.ActiveCellChanged(oldRowIndex, oldColumnIndex, m_activeRowIndex, m_activeColumnIndex))
				{
					EnsureVisible(m_activeRowIndex, m_activeColumnIndex);
					// Setting Position can fire CurrentChanged; OnListCurrentChanged then finds
					// the row index already equal to it and does nothing, so the two handlers do
					// not call each other in a loop.
					if (m_listManager != null && m_activeRowIndex != -1)
						m_listManager.Position = m_activeRowIndex;
					RaiseSelectionChanged();
				}
			}
		}

		
		public void EnsureVisible(int rowIndex, int columnIndex)
		{
			// Scroll positions count only non-docked rows, so the row index is shifted by the
			// docked count; docked rows give a negative value and never cause scrolling.
			int row = rowIndex - this.DockedRows;
			if (ScrollVVisible && row >=0 )
			{
				int rowTop = ScrollVPos;
				// A target at or above the current top row simply becomes the new top.
				if (row <= rowTop)
					ScrollVPos = row;
				else
				{
					// The visible height excludes the horizontal bar when it is shown, and the
					// fixed area holds the header row plus all docked rows.
					int viewport = this.ScrollHVisible ? this.Height - m_iScrollHeight: this.Height;
					int topHeight = this.ColumnHeadersVisible ? this.ColumnHeaderHeight : 0;
					for (int i = 0; i < this.DockedRows; i++)
						topHeight += m_colRows[i].Height;
					
					int height = topHeight;

					int iBegin = rowTop;
					int iEnd = m_colRows.Count - 1;

					// Slides a window from the current top: each row's height is added, and rows
					// are dropped from the top while the total exceeds the viewport. Example:
					// viewport 100, header 20, 16-pixel rows, top 0, target 6: by row 6 rows 0 and
					// 1 have been dropped, so the top becomes 2 and rows 2 to 6 fill exactly 100
					// pixels.
					for (int i = iBegin; i <= iEnd; i++)
					{
						height += m_colRows[i + this.DockedRows].Height;

						while(height > viewport)
						{
							height -= m_colRows[rowTop + 
								this.DockedRows].Height;
							rowTop++;
							// Stops dropping once the top passes the current row, which happens
							// when that row alone is taller than the remaining space.
							if (rowTop > i)
								break;
						}

						if (i == row)
						{
							ScrollVPos = rowTop;
							// Uses break, not return, so the horizontal adjustment below still
							// runs.
							break;
						}
					}
				}
			}

			// The horizontal adjustment mirrors the vertical one, using column widths, the
			// row-header width and docked columns.
			int col = columnIndex - this.DockedColumns;
			if (ScrollHVisible && col >=0 )
			{
				int colLeft = ScrollHPos;
				if (col <= colLeft)
					ScrollHPos = col;
				else
				{
					// The visible width excludes the vertical bar when it is shown.
					int viewport = this.ScrollVVisible ? this.Width - m_iScrollWidth: this.Width;
					int leftWidth = this.RowHeadersVisible ? this.RowHeaderWidth : 0;
					for (int i = 0; i < this.DockedColumns; i++)
						leftWidth += m_colColumns[i].Width;

					int width = leftWidth;

					int iBegin = colLeft;
					int iEnd = m_colColumns.Count - 1;

					for (int i = iBegin; i <= iEnd; i++)
					{
						width += m_colColumns[i + this.DockedColumns].Width;

						while(width > viewport)
						{
							width -= m_colColumns[colLeft + 
								this.DockedColumns].Width;
							colLeft++;
							if (colLeft > i)
								break;
						}

						if (i == col)
						{
							ScrollHPos = colLeft;
							return;
						}
					}
				}
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			// EventArgs carries no position, so the current mouse position is converted to client
			// coordinates; clicks outside every cell raise nothing.
			Point pos = this.PointToClient(Control.MousePosition);
			Cell cell = m_colCells.GetCellAtPoint(pos.X, pos.Y);
			if (cell != null)
			{
				if (cell.Header)
					RaiseCellClick(HeaderClick, cell);
				else
					RaiseCellClick(CellClick, cell);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			if (KeyNavigation == false)
				return;
			
			// A handler attached to KeyDown can set Handled to stop the grid's own navigation.
			if (e.Handled)
				return;
			
			int difCol = 0;
			int difRow = 0;

			// KeyData includes modifier keys, so Shift or Ctrl with an arrow matches no case and
			// moves nothing.
			switch(e.KeyData)
			{
				case Keys.Left:
					if (m_activeColumnIndex > 0)
						difCol = - 1;
					break;
				case Keys.Right:
					// Moves only within bounds, so nothing changes at an edge; with no active
					// cell, Right activates column 0 while the row index stays -1.
					if (m_activeColumnIndex < m_colColumns.Count - 1)
						difCol = 1;
					break;
				case Keys.Up:
					if (m_activeRowIndex > 0)
						difRow = - 1;
					break;
				case Keys.Down:
					if (m_activeRowIndex < m_colRows.Count - 1)
						difRow = 1;
					break;
				case Keys.Enter:
					// Enter reports the active cell through CellClick, the same event a mouse
					// click on a data cell raises.
					if (SelectedCell != null)
						RaiseCellClick(this.CellClick, SelectedCell);
					break;
			} // switch

			if (difCol != 0 || difRow != 0)
				ActivateCell(m_activeRowIndex + difRow, m_activeColumnIndex + difCol);
		}

		protected override bool IsInputKey( System.Windows.Forms.Keys keyData )
		{
			// Claiming these keys as input keys keeps the form from using them for focus movement
			// or the default button, so they reach OnKeyDown.
			switch(keyData)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Enter:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel (e);

			// Only a bar that has been created is scrolled, and setting its Value raises
			// ValueChanged, which goes through ScrollHandler.
			if (m_vScrollBar != null)
			{
				// One notch reports a delta of 120 and scrolls the system's wheel lines, as rows.
				// The value is clamped so the bar stops at Maximum-LargeChange+1, the last value a
				// user can reach by dragging.
				int val = m_vScrollBar.Value - e.Delta * SystemInformation.MouseWheelScrollLines / 120;

				// Example: Value 10, Delta -120 and 3 wheel lines give 13; with Maximum 40 and
				// LargeChange 10, any result above 30 becomes 31.
				if (val < m_vScrollBar.Minimum)
					val = m_vScrollBar.Minimum;

				if (val > (m_vScrollBar.Maximum - m_vScrollBar.LargeChange))
					val = m_vScrollBar.Maximum - m_vScrollBar.LargeChange + 1;

				m_vScrollBar.Value = val;
			}
		}

		

		/// <summary>
		/// Records where a resize drag began; Update stores start minus current, so dragging from x
		/// 100 to x 130 gives dx -30, and dragging right or down gives negative offsets.
		/// </summary>
		internal class clsDragDrop
		{
			public int xs;
			public int ys;
			public int dx = 0, dy = 0;

			public clsDragDrop(int x, int y)
			{
				xs = x;
				ys = y;
			}

			public void Update(int x, int y)
			{
				dx = xs - x;
				dy = ys - y;
			}
		}

		/// <summary>
		/// Non-null only between a mouse press that began a resize and the matching release.
		/// </summary>
		clsDragDrop m_dragDrop = null;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// was a cell edge moved?
			if (AllowResize && m_colCells.BeginResize(e.X, e.Y))
			{
				m_dragDrop = new clsDragDrop(e.X, e.Y);
				Invalidate();
			}
			else
			{
				Cell cell = m_colCells.GetCellAtPoint(e.X, e.Y);
				ActivateCell(cell);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			if (m_dragDrop != null)
			{
				// Each move repaints, so OnPaint draws the drag overlay at the new offset.
				m_dragDrop.Update(e.X, e.Y);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			if (m_dragDrop != null)
			{
				m_dragDrop.Update(e.X, e.Y);
				// A full recalculation is scheduled only when the cell collection reports that the
				// resize changed something; the drag state is cleared in either case.
				if (m_colCells.FinishResize(m_dragDrop.dx, m_dragDrop.dy))
					SetChangeGlobal();
				
				m_dragDrop = null;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//nothing
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Any state other than Valid rebuilds the back buffer; when that rebuild returns false
			// and a delayed load is still open, one more chunk of rows is read, and the connector
			// is closed once the reader is exhausted or a read fails.
			if (m_drawState != DrawState.Valid)
			{
				if (RedrawBackBuffer() == false)
				{
					if (DelayLoad && m_dbConnector.IsOpen)
						try
						{
							if (LoadDataChunk(true))
								CloseConnector();
						}catch
						{
							CloseConnector();
						}

				}
			}
			// The drag overlay is drawn directly on the screen graphics after the copy, so it
			// never becomes part of the buffered image.
			e.Graphics.DrawImage(m_bmpBuffer, 0, 0);

			if (m_dragDrop != null)
				m_colCells.DrawDragDrop(e.Graphics, m_dragDrop.dx, m_dragDrop.dy);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Bars are re-laid only if visible; the buffers are recreated only after the first
			// paint has created them, and recreating them marks the state Empty.
			if (ScrollVVisible)
				ScrollVSetBounds();
			if (ScrollHVisible)
				ScrollHSetBounds();

			if (m_grBuffer != null)
				UpdateDoubleBuffering();

			Invalidate();
		}

		public Cell GetCellAtPoint(Point clientCoords)
		{
			return m_colCells.GetCellAtPoint(clientCoords.X, clientCoords.Y);
		}

		public override void Refresh()
		{
			// Forces metrics to be recomputed, not just redrawn, on the repaint that follows.
			m_drawState = DrawState.Empty;
			base.Refresh();
		}

		// draws the logical stucture into the memory
		// precalculates all sizes (pos and width) and prerends all "colors"
		private bool Validate()
		{
			// A Valid or Changed state skips the metric pass and returns true; only Empty and
			// Scrolled call m_colCells.Create.
			bool ret = true;

			// if the structure changed, or we scrolled horizontally or vertically,
			// we have to recreate the bitmap
			if (m_drawState == DrawState.Empty || m_drawState == DrawState.Scrolled)
			{
				// get the state and the metrics
				ret = m_colCells.Create(m_border ? 1 : 0, base.Width, base.Height);

				// Scroll bars are shown or hidden only while their position is 0; a bar appears
				// when the grid is at least as wide or tall as the control.
				if (ScrollHPos == 0)
					ShowScrollH(base.Width <= m_colCells.GridWidth);

				if (ScrollVPos == 0)
					ShowScrollV(base.Height <= m_colCells.GridHeight);

				m_scrollDifH = 0;
				m_scrollDifV = 0;

				// no need to calculate again - the parameters of the control did NOT change.
				m_drawState = DrawState.Changed;
			}

			return ret;
		}

		protected internal bool Dirty
		{
			// Reading this property runs Validate first, so it can recompute the metrics and
			// change the draw state.
			get
			{
				// refresh the cell.Create
				Validate();

				return m_drawState == DrawState.Scrolled || m_drawState == DrawState.Empty;
			}
		}

		// create new bitmap of the size of the control
		private void UpdateDoubleBuffering()
		{
			int width = Width;
			int height = Height;

			// Both sides are clamped to at least 1 because a Bitmap cannot be created with a zero
			// or negative size.
			if (width < 1)
				width = 1;
			if (height < 1)
				height = 1;

			// dispose the old stuff if it is there
			if (m_grBuffer != null)
				m_grBuffer.Dispose();
			if (m_bmpBuffer != null)
				m_bmpBuffer.Dispose();
			if (m_grTmp != null)
				m_grTmp.Dispose();
			if (m_bmpTmp != null)
				m_bmpTmp.Dispose();

			// and create new
			m_bmpBuffer = new Bitmap(width, height);
			m_grBuffer = Graphics.FromImage(m_bmpBuffer);
			m_bmpTmp = new Bitmap(width, height);
			m_grTmp = Graphics.FromImage(m_bmpTmp);

			// force a recalculation and update on next Invalidate()
			m_drawState = DrawState.Empty;
		}

		// redraws the bitmap from cell.BoundingBox
		// used just internaly
		private bool RedrawBackBuffer()
		{
			// Buffers are created lazily on first paint, because the control's size is known by
			// then.
			if (m_grBuffer == null)
				UpdateDoubleBuffering();

			// draw into the buffer graphics
			bool ret = Validate();
			
			m_colCells.Draw(m_grBuffer);
			// The buffer is marked Valid even when Validate returned false; OnPaint uses that
			// return value to decide whether to load more rows.
			m_drawState = DrawState.Valid;

			return ret;
		}

		private void SetChangeScroll(int difH, int difV)
		{
			// if it was never drawn, there is nothing to change
			if (m_drawState == DrawState.Empty)
				return;

			// last calculation was invalidated - 
			// nothing interesting but if something failed - 
			// we are doomed
			if (m_drawState == DrawState.Changed)
			{
				m_drawState = DrawState.Empty;
				return;
			}

			// if there already was a scroll - which we do not care about - 
			// we amend the amount we scrolled
			m_scrollDifH += difH;
			m_scrollDifV += difV;

			// if we are back where we started - no problems
			if (m_scrollDifH == 0 && m_scrollDifV == 0)
				m_drawState = DrawState.Valid;
			else
				m_drawState = DrawState.Scrolled;

			Invalidate();
		}

		internal void SetChangeLocal(Cell cell)
		{
			// if it was never drawn, there is nothing to change
			if (m_drawState == DrawState.Empty)
				return;

			// last calculation was invalidated - 
			// nothing interesting but if something failed - 
			// we are doomed
			if (m_drawState == DrawState.Scrolled)
			{
				m_drawState = DrawState.Empty;
				return;
			}

			m_drawState = DrawState.Changed;

			Invalidate();
		}

		internal void SetChangeGlobal()
		{
			// Used by every setter that affects layout or colours: the next paint recomputes all
			// metrics and redraws the whole buffer.
			m_drawState = DrawState.Empty;
			Invalidate();
		}

		[
		Description("The width of the vertical scrollbar."),
		Category("Display"),
		DefaultValue(DefaultScrollWidth)
		]
		public int ScrollWidth
		{
			get { return m_iScrollWidth; }
			set
			{ 
				// Only re-lays the visible bar; the grid metrics are not recomputed.
				if (m_iScrollWidth != value)
				{
					m_iScrollWidth = value;
					if (ScrollVVisible)
						ScrollVSetBounds();
				}
			}
		}

		[
		Description("The height of the horizontal scrollbar."),
		Category("Display"),
		DefaultValue(DefaultScrollWidth)
		]
		public int ScrollHeight
		{
			get { return m_iScrollHeight; }
			set
			{ 
				if (m_iScrollHeight != value)
				{
					m_iScrollHeight = value;
					if (ScrollHVisible)
						ScrollHSetBounds();
				}
			}
		}

		internal void OnColumnsChanged()
		{
			// The state is set to Empty before the bar is clamped, so a ValueChanged raised by
			// clamping reaches SetChangeScroll, which returns early.
			SetChangeGlobal();
			ScrollHUpdate(ScrollHPos);
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public bool ScrollHVisible
		{
			get
			{
				if (m_hScrollBar == null)
					return false;
				else
					return m_hScrollBar.Visible;
			}
		}

		private void ScrollHSetBounds()
		{
			// The horizontal bar spans the full width along the bottom edge; the vertical bar is
			// shortened instead.
			m_hScrollBar.Bounds = new Rectangle(0, Height - m_iScrollHeight, Width, m_iScrollHeight);
		}

		private void ScrollHUpdate(int value)
		{
			if (m_hScrollBar == null)
				return;
			m_hScrollBar.Minimum = 0;
			// The page size is the number of DefaultColumnWidth columns that fit, minus docked
			// ones, and Maximum is set so that the highest reachable value, Maximum - LargeChange
			// + 1, equals the last scrollable column. Example: width 300 gives 4, minus 1 docked
			// gives 3; with 10 columns max is 8, Maximum 10, reachable 8.
			int pv = (Width)/DefaultColumnWidth - m_cDockedCols;
			m_hScrollBar.LargeChange = pv > 0 ? pv: 1;
			int max = m_colColumns.Count - m_cDockedCols - 1;
			int maxValue = max + pv - 1;
			if (maxValue < 0)
				maxValue = 0;
			m_hScrollBar.Maximum = maxValue;
			// The requested position is clamped to 0 through max before it is assigned, which
			// raises ValueChanged when it differs from the current value.
			if (value > max)
				value = max;
			if (value < 0)
				value = 0;
			m_hScrollBar.Value = value;
		}

		private void ShowScrollH(bool bShow)
		{
			if (!bShow && ScrollHVisible)
			{
				m_hScrollBar.Visible = false;
				// The vertical bar's height depends on whether this bar is shown, so it is re-laid
				// whenever this bar appears or disappears.
				if (ScrollVVisible)
					ScrollVSetBounds();
			}
			else if (bShow && !ScrollHVisible)
			{
				if (m_hScrollBar == null)
				{
					m_hScrollBar = new HScrollBar();
					ScrollHSetBounds();
					m_hScrollBar.SmallChange = 1;
					ScrollHUpdate(0);
					this.Controls.Add(m_hScrollBar);
					// The handler is attached after the initial ScrollHUpdate(0), so setting up
					// the bar does not go through the scroll path.
					m_hScrollBar.ValueChanged += new EventHandler(ScrollHandler);
				}
				else
					ScrollHSetBounds();

				m_hScrollBar.Visible = true;

				if (ScrollVVisible)
					ScrollVSetBounds();
			}
		}

		/// <summary>
		/// Last value seen from the horizontal bar; OnScrollHorizontal passes the difference to
		/// SetChangeScroll.
		/// </summary>
		int m_scrollLastH = 0;
		private void OnScrollHorizontal()
		{
			int pos = m_hScrollBar.Value;
			SetChangeScroll(pos - m_scrollLastH, 0);

			m_scrollLastH = pos;
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public int ScrollHPos
		{
			get 
			{
				// Without a bar the position reads 0 and writes are ignored; with a bar, values
				// outside Minimum to Maximum make the ScrollBar throw.
				if (m_hScrollBar != null)
					return m_hScrollBar.Value;

				return 0;
			}
			set 
			{
				if (m_hScrollBar != null)
					m_hScrollBar.Value = value;
			}
		}
		

		internal void OnRowsChanged()
		{
			// Same order as OnColumnsChanged: mark Empty first, then clamp the vertical bar to the
			// new row count.
			SetChangeGlobal();
			ScrollVUpdate(ScrollVPos);
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public bool ScrollVVisible
		{
			get
			{
				if (m_vScrollBar == null)
					return false;
				else
					return m_vScrollBar.Visible;
			}
		}
		
		private void ScrollVSetBounds()
		{
			int height = Height;
			// The vertical bar stops above the horizontal bar when that bar is visible.
			if (m_hScrollBar != null && m_hScrollBar.Visible)
				height -= m_iScrollHeight;
			m_vScrollBar.Bounds = new Rectangle(Width - m_iScrollWidth, 0, m_iScrollWidth, height);
		}

		private void ScrollVUpdate(int value)
		{
			if (m_vScrollBar == null)
				return;
			m_vScrollBar.Minimum = 0;
			// Same page arithmetic as ScrollHUpdate, using DefaultRowHeight: height 160 gives 10
			// rows per page before docked rows are subtracted.
			int pv = Height/DefaultRowHeight - m_cDockedRows;
			m_vScrollBar.LargeChange = pv > 0 ? pv: 1;
			int max = m_colRows.Count - m_cDockedRows - 1;
			int maxValue = max + pv - 1;
			if (maxValue < 0)
				maxValue = 0;
			m_vScrollBar.Maximum = maxValue;
			if (value > max)
				value = max;
			if (value < 0)
				value = 0;
			m_vScrollBar.Value = value;
		}

		private void ShowScrollV(bool bShow)
		{
			if (!bShow && ScrollVVisible)
			{
				// Hiding needs no re-layout of the horizontal bar, which always spans the full
				// width.
				m_vScrollBar.Visible = false;
			}
			else if (bShow && !ScrollVVisible)
			{
				if (m_vScrollBar == null)
				{
					m_vScrollBar = new VScrollBar();
					ScrollVSetBounds();
					m_vScrollBar.SmallChange = 1;
					ScrollVUpdate(0);
					this.Controls.Add(m_vScrollBar);
					m_vScrollBar.ValueChanged += new EventHandler(ScrollHandler);
				}
				else
					ScrollVSetBounds();

				m_vScrollBar.Visible = true;
			}
		}

		/// <summary>
		/// Last value seen from the vertical bar, used by OnScrollVertical to compute the scroll
		/// difference.
		/// </summary>
		int m_scrollLastV = 0;
		private void OnScrollVertical()
		{
			int pos = m_vScrollBar.Value;
			SetChangeScroll(0, pos - m_scrollLastV);

			m_scrollLastV = pos;
		}

		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public int ScrollVPos
		{
			get 
			{
				if (m_vScrollBar != null)
					return m_vScrollBar.Value;

				return 0;
			}
			set 
			{
				if (m_vScrollBar != null)
					m_vScrollBar.Value = value;
			}
		}

		object m_dataSource = null;
		/// <summary>
		/// Set only while bound; ActivateCell writes its Position, and its CurrentChanged event
		/// moves the active row.
		/// </summary>
		private System.Windows.Forms.CurrencyManager m_listManager = null;
		Conversion m_conversion = null;

		[
		Description("The data source of the displayed rows."),
		Category("Data"),
		Browsable(false),
		DefaultValue(null)
		]
		public object DataSource
		{
			get { return m_dataSource; }
			// Binding is done at once when a BindingContext exists; otherwise the source is only
			// stored and bound in OnBindingContextChanged.
			set { BindTo(value); }
		}
		
		private void RemoveActiveHandlers()
		{
			if (m_listManager != null)
			{
				if (m_listManager.List is IBindingList)
					((IBindingList) m_listManager.List).ListChanged -= new ListChangedEventHandler(OnListChanged);
				m_listManager.CurrentChanged -= new System.EventHandler(OnListCurrentChanged);
			}
		}

		private void SetActiveHandlers()
		{
			if (m_listManager != null)
			{
				if (m_listManager.List is IBindingList)
					((IBindingList) m_listManager.List).ListChanged += new ListChangedEventHandler(OnListChanged);
				m_listManager.CurrentChanged += new System.EventHandler(OnListCurrentChanged);
			}
		}

		private void BindTo(object dataSource)
		{
			if (this.BindingContext == null)
				m_dataSource = dataSource;
			else
			{
				if (dataSource == null)
				{
					// Unbinding detaches the handlers and the manager; ReloadDataSource then has
					// no manager, so the rows already shown are left in place.
					RemoveActiveHandlers();
					m_listManager = null;
					m_dataSource = null;
					ReloadDataSource();
				}
				else
				{
					// Only IList and IListSource are accepted; any other type throws before the
					// current binding is touched.
					if (! (dataSource is System.Collections.IList || dataSource is IListSource))
						throw new ArgumentException("Not an IList or IListSource");
					RemoveActiveHandlers();
					m_dataSource = dataSource;
					// Handlers are removed before switching managers and attached only after the
					// rows have been reloaded.
					m_listManager = (CurrencyManager)this.BindingContext[dataSource, null];
					m_listManager.Refresh();
					ReloadDataSource();
					SetActiveHandlers();
				}
			}
		}

		private void ReloadDataSource()
		{
			if (m_listManager != null)
			{
				// Rebuilds every row from the list each time, with DefaultRowHeight and a mapping
				// of the list's current item properties.
				m_colRows.Clear();
				Mapping map = new Mapping(m_listManager.GetItemProperties());
				for(int i = 0; i < m_listManager.List.Count; i++)
				{
					Row item = new Row(DefaultRowHeight, m_listManager.List[i], map);
					m_colRows.Add(item);
				}
			}
		}

		internal void OnListChanged(object sender, ListChangedEventArgs args)
		{
			switch(args.ListChangedType)
			{
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemMoved:
				case ListChangedType.ItemDeleted:
				case ListChangedType.Reset:
					// Structural changes rebuild all rows, while a changed item only forces a full
					// redraw.
					ReloadDataSource();
					break;

				case ListChangedType.ItemChanged:
					SetChangeGlobal();
					break;

				case ListChangedType.PropertyDescriptorAdded:
				case ListChangedType.PropertyDescriptorChanged:
				case ListChangedType.PropertyDescriptorDeleted:
					// A schema change rebinds the same source, which also rebuilds the property
					// mapping used for rows.
					BindTo(m_dataSource);
					break;
			}
		}

		protected override void OnBindingContextChanged(EventArgs e)
		{
			// Binding happens before the base call, so the list manager comes from the new
			// context.
			BindTo(m_dataSource);
			base.OnBindingContextChanged (e);
		}

		private void ScrollHandler(object sender, EventArgs e)
		{
			// Both bars share this handler, and the sender picks the direction; the Scroll event
			// is passed on with the bar's own event args.
			if (sender == m_vScrollBar)
				OnScrollVertical();
			else if (sender == m_hScrollBar)
				OnScrollHorizontal();

			// post it to the outside
			if (Scroll != null)
				Scroll(this, e);
		}

		private void OnStyleChanged(object sender, EventArgs e)
		{
			SetChangeGlobal();
		}

		public void SaveXml(string fileName)
		{
			// The file is written as UTF-16, and the root element wraps the single SmartGrid
			// element plus any image lists.
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
			// The file is closed even when saving fails.
			try
			{
				writer.Formatting = System.Xml.Formatting.Indented;
				
				writer.WriteStartDocument(true);
				writer.WriteStartElement("DSSmartGrid");
				writer.WriteAttributeString("xmlns", null, "http://www.gridvendor.example/schemas/DSSmartGrid.xsd");

				this.SaveXml(writer);

				writer.WriteEndElement();
				writer.Flush();
			}
			finally
			{
				writer.Close();
			}
		}

		public void SaveXml(XmlWriter writer)
		{
			// A new Conversion is created for each save with the control's designer site and is
			// cleared at the end.
			m_conversion = new Conversion(this.Site);

			writer.WriteStartElement("SmartGrid");
			this.SaveProperties(writer, this);

			foreach(Style item in this.Styles)
			{
				// Styles with an empty name are not written.
				if (item.Name == "")
					continue;

				writer.WriteStartElement("Style");
				writer.WriteAttributeString("Name", item.Name);
				this.SaveProperties(writer, item);
				writer.WriteEndElement();
			}

			foreach(Column item in this.Columns)
			{
				writer.WriteStartElement("Column");
				this.SaveProperties(writer, item);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();

			// Image lists are written after the SmartGrid element closes, taken from
			// m_conversion.ImageLists once every property has gone through m_conversion.Serialize.
			foreach(ImageList imageList in m_conversion.ImageLists)
			{
				writer.WriteStartElement("ImageList");
				writer.WriteAttributeString("Name", imageList.Site.Name);
				writer.WriteAttributeString("ImageSize", m_conversion.Serialize(imageList.ImageSize));
				foreach(Image image in imageList.Images)
				{
					System.IO.MemoryStream stm = new System.IO.MemoryStream();
					System.Drawing.Imaging.ImageCodecInfo[] encoders;
					encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

					// Get the MIME encoder.
					System.Drawing.Imaging.ImageCodecInfo jpgEncoder = null;
					// The last encoder whose MIME type is image/jpeg is used, at quality 100, and
					// the encoded bytes are written as base64.
					for(int j = 0; j < encoders.Length; ++j)
					{
						if (encoders[j].MimeType == "image/jpeg")
							jpgEncoder = encoders[j];
					}

					// Create an Encoder object based on the GUID
					System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
					myEncoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
							
					image.Save(stm, jpgEncoder, myEncoderParameters);

					writer.WriteStartElement("Image");
					writer.WriteStartElement("Data");
					byte[] data = stm.ToArray();
					writer.WriteBase64(data, 0, data.Length);
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
			}

			m_conversion = null;
		}

		private void SaveProperties(XmlWriter writer, object data)
		{
			// Only browsable properties with visible designer serialization are written, and
			// values equal to their DefaultValue attribute are skipped.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(data, new Attribute[] {BrowsableAttribute.Yes, DesignerSerializationVisibilityAttribute.Visible});
			foreach(PropertyDescriptor pd in pdc)
			{
				object value = pd.GetValue(data);
				if (!IsDefaultValue(pd, value))
				{
					writer.WriteStartElement("Property");
					writer.WriteAttributeString("Name", pd.Name);
					writer.WriteAttributeString("Value", m_conversion.Serialize(value)); 
					writer.WriteEndElement();
				}
			}
		}

		private static bool IsDefaultValue(PropertyDescriptor pd, object value)
		{
			// A property without a DefaultValue attribute is never treated as default, so it is
			// always written; a null default matches only a null value.
			DefaultValueAttribute attr = (DefaultValueAttribute)pd.Attributes[typeof(DefaultValueAttribute)];
			if (attr == null)
				return false;

			if (attr.Value != null)
				return attr.Value.Equals(value);

			return value == attr.Value;
		}

		public void LoadXml(string location)
		{
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(location);
				// With no resolver, external resources referenced by the document are not fetched,
				// and only significant whitespace is reported.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.Significant;
				LoadXml(reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				reader = null;
			}
		}

		public void LoadXml(XmlReader reader)
		{
			m_conversion = new Conversion(this.Site);
			
			// Scans every node and dispatches on its name alone; Conversion lives only for this
			// pass.
			while(reader.Read())
			{
				switch(reader.Name)
				{
					case "ImageList":
						ReadImageList(reader);
						break;
					case "SmartGrid":
						ReadSmartGrid(reader);
						break;
				}
			}

			m_conversion = null;
		}

		private void ReadImageList(XmlReader reader)
		{
			try
			{
				string name = reader["Name"];
				string imageSizeVal = reader["ImageSize"];
				// An image list is looked up by name through Conversion; an unknown name skips the
				// element, and an invalid ImageSize is ignored.
				ImageList imageList = m_conversion.GetImageList(name);
				if (imageList == null)
					return;

				try
				{
					if (imageSizeVal != null)
						imageList.ImageSize = Conversion.SizeFromString(imageSizeVal);
				}
				catch{}

				// Existing images are cleared before reading, so the list ends up holding only the
				// images in the file.
				if (imageList.Images.Count > 0)
					imageList.Images.Clear();
				
				if (reader.IsEmptyElement)
					return;

				byte[] buffer = new byte[1000];
				int cb;

				while(reader.Read())
				{
					if (reader.Name == "Data")
					{
						try
						{
							System.IO.MemoryStream memoryStream;
							// XmlTextReader decodes base64 in 1000-byte chunks; any other reader
							// decodes the whole element text at once. An image that fails to
							// decode is skipped.
							if (reader is System.Xml.XmlTextReader)
							{
								memoryStream = new System.IO.MemoryStream();
								while((cb = ((XmlTextReader) reader).ReadBase64(buffer, 0, 1000)) > 0)
								{
									memoryStream.Write(buffer, 0, cb);
								}
								memoryStream.Position = 0;
							}
							else
								memoryStream = new System.IO.MemoryStream(Convert.FromBase64String(reader.ReadString()));
							
							Bitmap bitmap = new Bitmap(memoryStream);
							memoryStream.Close();
							imageList.Images.Add(bitmap);
						}
						catch{}
						
						reader.ReadEndElement();
					}
					// Reading stops at the ImageList end tag; any other error ends the read
					// silently.
					if (reader.NodeType == System.Xml.XmlNodeType.EndElement && 
						reader.Name == "ImageList")
						return;
				}
			}
			catch{}
		}

		private void ReadSmartGrid(XmlReader reader)
		{
			// Styles and columns are cleared first, so even an empty SmartGrid element removes
			// them.
			this.Styles.Clear();
			this.Columns.Clear();

			if (reader.IsEmptyElement)
				return;
			
			// Continues until a node named SmartGrid, its end tag; each node is handled in its own
			// try so one bad property does not stop the load.
			while(reader.Read())
			{
				try
				{
					switch(reader.Name)
					{
						case "Style":
							Style st = this.ReadStyle(reader);
							if (st != null)
								this.Styles.Add(st);
							break;
						case "SmartGrid":
							return;
						case "Column":
							Column c = this.ReadColumn(reader);
							if (c != null)
								this.Columns.Add(c);
							break;
						case "Property":
							// Only grid-level Property elements arrive here, because ReadStyle and
							// ReadColumn consume the properties nested in their own elements.
							m_conversion.SetProperty(this, reader["Name"], reader["Value"]);
							break;
					}
				}
				catch
				{}
			}
		}

		private Style ReadStyle(XmlReader reader)
		{
			// An empty Style element returns null, so it is dropped even if it has a Name.
			if (reader.IsEmptyElement)
				return null;

			string name = reader["Name"];
			Style style = new Style();
			style.Name = name;
			
			while(reader.Read())
			{
				try
				{
					switch(reader.Name)
					{
						// The next node named Style, the end tag, ends the style.
						case "Style":
							return style;
						case "Property":
							m_conversion.SetProperty(style, reader["Name"], reader["Value"]);
							break;
					}
				}
				catch{}
			}
			return style;
		}

		private Column ReadColumn(XmlReader reader)
		{
			// An empty Column element yields no column; otherwise properties are applied until the
			// Column end tag.
			if (reader.IsEmptyElement)
				return null;
			Column c = new Column();
			TypeDescriptor.GetProperties(c);
			
			while(reader.Read())
			{
				try
				{
					switch(reader.Name)
					{
						case "Column":
							return c;
						case "Property":
							m_conversion.SetProperty(c, reader["Name"], reader["Value"]);
							break;
					}
				}
				catch{}
			}
			
			return c;
		}
		
		private void OnListCurrentChanged(object sender, EventArgs e)
		{
			// Moves the active row to the list position while keeping the column; the comparison
			// stops a loop with ActivateCell, which sets Position.
			if (m_activeRowIndex != m_listManager.Position)
				ActivateCell(m_listManager.Position, m_activeColumnIndex);
		}
	}
}
