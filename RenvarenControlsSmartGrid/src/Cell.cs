/*
 * Builds and paints the visible part of a grid as a two-dimensional array of cell objects.
 * CellCollection.Create uses the scroll position and the docked counts to pick the columns and
 * rows that fit, then creates one Cell per visible row and column and records each cell's pixel
 * origin. Draw then paints the background, the cells, the grid lines and the border, in that
 * order. Cells get their data, style and colours through their Row, their Column and the parent
 * grid, and report selection or data changes back to the grid. Resizing takes three steps:
 * BeginResize hit-tests an edge, DrawDragDrop previews the new size, and FinishResize applies it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Renvaren.Drawing;

namespace Renvaren.Controls.SmartGrid
{

	/// <summary>
	/// One grid position at a known pixel origin. A RowIndex or ColumnIndex of -1 marks a header
	/// cell, and X and Y stay -1 for cells made outside the visible layout.
	/// </summary>
	public class Cell
	{

		protected SmartGrid	Parent = null;
		
		public readonly int		RowIndex = -1;
		public readonly int		ColumnIndex = -1;
		public readonly Column	Column = null;
		public readonly Row		Row = null;

		/// <summary>
		/// Top-left pixel of the cell in the grid area, fixed at construction.
		/// </summary>
		private int		m_X = -1;
		private int		m_Y = -1;
		private Style	m_Style = null;
		private bool	m_bSelected = false;

		/// <summary>
		/// Creates a cell with no screen position or selection, as the indexer does for positions
		/// that are not displayed.
		/// </summary>
		internal Cell(SmartGrid parent, int rowIndex, int columnIndex): this(parent, rowIndex, columnIndex, -1, -1, false)
		{}

		internal Cell(SmartGrid parent, int rowIndex, int columnIndex, int x, int y, bool bSelected)
		{
			RowIndex = rowIndex;
			ColumnIndex = columnIndex;

			Parent = parent;

			m_X = x;
			m_Y = y;


			// The Row and Column are looked up once here, and the cell keeps these references from
			// then on.
			Column = parent.Columns[columnIndex];
			Row = parent.Rows[rowIndex];
			
			m_Style = Column.GetStyle(this);

			m_bSelected = bSelected;
		}

		/// <summary>
		/// Copies position, coordinates and selection, but Row, Column and style are looked up
		/// again from the parent rather than taken from the source cell.
		/// </summary>
		internal Cell(Cell cell): this(cell.Parent, cell.RowIndex, cell.ColumnIndex, cell.X, cell.Y, cell.Selected)
		{}


		public int X
		{
			get { return m_X;}
		}
		public int Y
		{
			get { return m_Y;}
		}


		/// <summary>
		/// True for odd row indices, so rows 1, 3 and 5 get the alternate background. The header
		/// index -1 is also odd here, but CellTypeIndex tests Header first.
		/// </summary>
		public bool Alternating
		{
			get { return ((RowIndex & 0x0001) == 1); }
		}

		public bool Header
		{
			get { return ColumnIndex < 0 || RowIndex < 0; }
		}

		/// <summary>
		/// A change reports the cell to the parent through SetChangeLocal. Setting the value it
		/// already has does nothing, so clearing an already cleared cell raises no notification.
		/// </summary>
		public bool Selected
		{
			get { return m_bSelected;}
			set 
			{ 
				if (m_bSelected != value)
				{
					m_bSelected = value; 
					Parent.SetChangeLocal(this);
				}
			}
		}


		
		public int Width
		{
			get { return Column.Width; }
		}

		public int Height
		{
			get { return Row.Height; }
		}

		public virtual System.Drawing.Image Image
		{
			get 
            {
				return Column.GetImage(this); 
			}
			set 
            {
				// only in custom cell
			}
		}

		/// <summary>
		/// Reads and writes the value stored in the Row under this cell's Column. Every write is
		/// reported to the parent, even when the value is unchanged.
		/// </summary>
		public object Data
		{
			get { return Row[Column]; }
			set 
            {
				Row[Column] = value;
                Parent.SetChangeLocal(this);
			}
		}

		/// <summary>
		/// The displayed string is derived on every read by passing Data through the current
		/// Style's Format.
		/// </summary>
		public virtual string Text
		{
			get
			{
				return Style.Format(Data); 
            }
			set
			{
				// only in custom cell
			}
		}

		/// <summary>
		/// Asks the Column on every read, so a style change on the column takes effect without
		/// rebuilding the cell.
		/// </summary>
		public virtual Style Style
		{
			get {return Column.GetStyle(this);}
			set
			{
				// only in custom cell
			}
		}


		internal int CellTypeIndex
		{
			// Index of the cell's background in the parent's color table. Its foreground is found
			// at CellFore plus this value.
			get
			{
				// Priority is header, then selected, then alternating, then plain. A selected odd
				// row therefore uses the selected colour, and header cells never show selection
				// colours.
				return (int)(Header ? ColorElements.CellBackHeader : (Selected ? ColorElements.CellBackSelected :
					(Alternating ? ColorElements.CellBackAlt : ColorElements.CellBack)));
			}
		}

		protected internal virtual void Draw(Graphics gr)
		{
            Style style = this.Style; 
            System.Drawing.Rectangle rImage;
			System.Drawing.Rectangle rText;

			int w = Width;
			int h = Height;
			int ixType = CellTypeIndex;

			System.Drawing.Color bgcolor = style.BackColor;
			// A Transparent style colour means the style sets no colour of its own, so the grid's
			// colour table supplies one for this cell type.
			if (bgcolor == System.Drawing.Color.Transparent)
				bgcolor = Parent.GetColor(ixType);

			gr.FillRectangle(SmartGrid.GetBrush(bgcolor), m_X, m_Y, w, h );

			ImagePosition imgpos = style.ImagePosition;
			
			// A Foreground image replaces the text entirely, and with None the Image property is
			// never read.
			string text = (imgpos == ImagePosition.Foreground) ? null : Text;
			System.Drawing.Image img = (imgpos == ImagePosition.None) ? null : Image;

			// Background and Foreground images cover the whole cell. The text rectangle is inset 2
			// pixels on the left and 1 at the top, and is 3 and 2 pixels smaller, so it ends
			// before the last pixel column, where DrawGrid draws its lines.
			if (imgpos == ImagePosition.Background || imgpos == ImagePosition.Foreground)
			{
				rImage = new Rectangle(m_X, m_Y, w, h);
				rText = new Rectangle(m_X + 2, m_Y + 1, w - 3, h - 2);
			}
			else if (img != null)
			{
				// The image is clipped to the cell width. Example: a 50-pixel cell with a 16-pixel
				// Left image puts the image at pixels 0 to 15 and the text at 18 with width 31;
				// with Right, the image starts at 34.
				int imgw = System.Math.Min(img.Width, w);
				if (imgpos == ImagePosition.Left)
				{
					rImage = new Rectangle(m_X, m_Y, imgw, h);
					rText = new Rectangle(m_X + imgw + 2, m_Y + 1, w - imgw - 3, h - 2);
					// When the image takes the whole width, the text is dropped instead of being
					// drawn into a rectangle of zero or negative width.
					if (rText.Width <= 0)
						text = null;
				}
				else // ImagePosition.Right
				{
					rImage = new Rectangle(m_X + w - imgw, m_Y, imgw, h);
					if (rImage.X < 0)
						rImage.X = 0;
					rText = new Rectangle(m_X + 2, m_Y + 1, w - imgw - 3, h - 2);
					if (rText.Width <= 0)
						text = null;
				}
			}
			else
			{
				// Left or Right with no image, or None, uses the full inset text rectangle.
				rImage = System.Drawing.Rectangle.Empty;
				rText = new Rectangle(m_X + 2, m_Y + 1, w - 3, h - 2);
			}


			if (img != null)
			{
				Alignment imgAlign = style.ImageAlignment;
				// Default alignment falls back to the column's alignment, and the text below
				// follows the same rule.
				if (imgAlign == Alignment.Default)
					imgAlign = this.Column.Alignment;

				System.Drawing.Color transparencyColor = style.TransparentColor;
				// AutoTransparent takes the colour of the image's top-left pixel as the
				// transparent colour, in place of TransparentColor.
				if (style.AutoTransparent)
					transparencyColor = ((Bitmap)img).GetPixel(0, 0);

				Utility.DrawImage(gr, img, rImage, transparencyColor, imgAlign, style.AutoResize);
			}

			if (text != null)
			{
				System.Drawing.Color fgcolor = style.ForeColor;
				if (fgcolor == System.Drawing.Color.Transparent)
					fgcolor = Parent.GetColor((int)ColorElements.CellFore + ixType);

				Alignment txtAlign = style.TextAlignment;
				if (txtAlign == Alignment.Default)
					txtAlign = this.Column.Alignment;

				Renvaren.Drawing.Utility.DrawAlignedText(gr, text, style.Font, SmartGrid.GetBrush(fgcolor), rText, txtAlign);
			}
		}
	}

	/// <summary>
	/// Wraps a laid-out cell with optional overrides for text, image and style. Each property
	/// returns its override when one is set and otherwise the base's derived value, so assigning
	/// null restores the default.
	/// </summary>
	public class CustomCell: Cell
	{
		private string		m_Text = null;
		private System.Drawing.Image	m_Image = null;
		private Style		m_Style = null;

		public CustomCell(Cell cell): base(cell)
		{}

		public override string Text
		{
			get 
			{
				if (m_Text == null)
					return base.Text;
				return m_Text;
			}
			set
			{
				m_Text = value;
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
            if (m_Image == null)
					return base.Image;
				return m_Image; 
			}
			set
			{
				m_Image = value;
			}
		}
		public override Style Style
		{
			get 
			{
				if (m_Style == null)
					return base.Style;
				return m_Style;
			}
			set
			{
				m_Style = value;
			}
		}
	}

	/// <summary>
	/// The cell in the row-header column, drawn as a plain background with a triangle marker on the
	/// active row.
	/// </summary>
	internal class RowHeaderCell: Cell
	{
		internal RowHeaderCell(SmartGrid parent, int rowIndex, int columnIndex, int x, int y, bool bSelected): base(parent, rowIndex, columnIndex, x, y, bSelected)
		{}

		/// <summary>
		/// Hides Cell.Selected rather than overriding it, and follows the grid's active row. Code
		/// that reaches the cell as a Cell, including CellTypeIndex, still sees the stored flag,
		/// which Create always passes as false.
		/// </summary>
		public new bool Selected
		{
			get 
			{ 
				int index = Parent.ActiveRowIndex;
				if (index == RowIndex && index != -1)
					return true;
				return false;
			}
		}

		protected internal override void Draw(Graphics gr)
		{
			int w = Width;
			int h = Height;
			System.Drawing.Color bgcolor = Style.BackColor;
			if (bgcolor == System.Drawing.Color.Transparent)
				bgcolor = Parent.GetColor( CellTypeIndex );
			gr.FillRectangle(SmartGrid.GetBrush(bgcolor), X, Y, w, h);
			if (Selected)
			{
				System.Drawing.Color fgcolor = Style.ForeColor;
				if (fgcolor == System.Drawing.Color.Transparent)
					fgcolor = Parent.GetColor((int)ColorElements.CellFore + CellTypeIndex);
				// A right-pointing triangle with corners at (3,2), (3,12) and (8,7) from the cell
				// origin, 10 pixels tall and 5 wide, filled in the foreground colour.
				System.Drawing.Point[] pts = new System.Drawing.Point[3];
				pts[0].X = X + 3; pts[1].X = X + 3; pts[2].X = X + 8;
				pts[0].Y = Y + 2; pts[1].Y = Y + 12; pts[2].Y = Y + 7;
				gr.FillPolygon(SmartGrid.GetBrush(fgcolor), pts);
			}
		}
	}

	/// <summary>
	/// Holds the visible columns, rows and cells from the last Create call. Cells are addressed by
	/// display position, not by model index.
	/// </summary>
	public class CellCollection
	{
		private SmartGrid	Parent = null;
		/// <summary>
		/// Display order of columns: the header column first when row headers are shown, then the
		/// docked columns, then the scrolled ones. Zero-width columns are left out.
		/// </summary>
		private Column[]		m_Columns = null;
		private Row[]			m_Rows = null;
		/// <summary>
		/// Indexed as [display row, display column].
		/// </summary>
		private Cell[,]			m_Cells = null;

		private int				m_width = 0;
		/// <summary>
		/// Right edge of the last laid-out column, capped at the area width. GetCellAtPoint treats
		/// points at or past it as outside the grid, and GridHeight does the same for rows.
		/// </summary>
		internal int				GridWidth = 0;
		private int				m_height = 0;
		internal int				GridHeight = 0;

		/// <summary>
		/// Scratch list that Create reuses for both the column pass and the row pass.
		/// </summary>
		private System.Collections.ArrayList	m_list = new System.Collections.ArrayList();

		/// <summary>
		/// Display column or row being resized, or -1 when none. At most one of the two is set at a
		/// time.
		/// </summary>
		private int				m_resizex = -1;
		private int				m_resizey = -1;
        
		internal CellCollection(SmartGrid parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// Fills the two strips that cells do not cover: the strip right of GridWidth down to
		/// GridHeight, then the full width below GridHeight.
		/// </summary>
		private void DrawBackground(Graphics gr)
		{
			Brush brush = SmartGrid.GetBrush(Parent.BackgroundColor);
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(GridWidth, 0, m_width - GridWidth, GridHeight);
			gr.FillRectangle( brush, rect);

			rect.X = 0;
			rect.Width = m_width;
			rect.Y = GridHeight;
			rect.Height = m_height - GridHeight;
			gr.FillRectangle(brush, rect );
		}

		private void DrawCells(Graphics gr)
		{
			int cx = m_Columns.Length;
			int cy = m_Rows.Length;

			for(int i = 0; i < cy; i++)
			{
				for(int j = 0; j < cx; j++)
				{
					m_Cells[i,j].Draw(gr);
				}
			}
		}

		private void DrawGrid(Graphics gr)
		{
            System.Drawing.Color black = System.Drawing.Color.Black;

			int cx = m_Columns.Length;
			int cy = m_Rows.Length;
			if (cx == 0 || cy == 0)
				return;

			// Display positions of the header row and the header column, or -1 when they are
			// hidden.
			int ixHdr = Parent.ColumnHeadersVisible ? 0 : -1;
			int ixFirstCol = Parent.RowHeadersVisible ? 0 : -1;

			// Display row of the last docked row, whose bottom edge gets a black separator.
			// Example: with the header shown and 2 docked rows it is 2; with no header it is 1.
			int ixRowEnd = Parent.DockedRows > 0 ? ixHdr + Parent.DockedRows : -1;
			int ixColEnd = Parent.DockedColumns > 0 ? ixFirstCol + Parent.DockedColumns : -1;

			int x0 = m_Cells[0, 0].X;
			int y0 = m_Cells[0, 0].Y;

			// Length of the black part of each vertical line inside the header row.
			int offsetY = Parent.ColumnHeadersVisible ? (m_Cells[0,0].Height-1) : 0;
			int offsetX = Parent.RowHeadersVisible ? (m_Cells[0,0].Width-1) : 0;

			for(int i = 0; i < cx; i++)
			{
				int x = m_Cells[0,i].X + m_Cells[0,i].Width-1;
				// The header column and the last docked column are skipped here and drawn in black
				// afterwards. Any other column can turn its line off through GridLine.
				if (i != ixFirstCol && i != ixColEnd && m_Cells[0,i].Column.GridLine)
				{
					if (offsetY > 0)
						gr.DrawLine(SmartGrid.GetPen(black), x, y0, x, y0+offsetY);
					gr.DrawLine(SmartGrid.GetPen(Parent.GridLineColor), x, y0+offsetY, x, GridHeight-1);
				}
			}

			if (Parent.GridLines)
			{
				for(int i = 0; i < cy; i++)
				{
					int y = m_Cells[i,0].Y + m_Cells[i,0].Height-1;
					if (i == ixHdr || i == ixRowEnd)
					{
						gr.DrawLine(SmartGrid.GetPen(black), x0, y, GridWidth - 1, y);
					}
					else
					{
						// The segment across the row-header column is black, and the rest of the
						// line uses GridLineColor.
						if (offsetX > 0)
							gr.DrawLine(SmartGrid.GetPen(black), x0, y, x0+offsetX, y);
						gr.DrawLine(SmartGrid.GetPen(Parent.GridLineColor), x0+offsetX, y, GridWidth - 1, y);
					}
				}
			}
			else
			{
				// Without GridLines, only the header separator and the docked separator are drawn.
				if (ixHdr >= 0)
				{
					int y = m_Cells[ixHdr,0].Y + m_Cells[ixHdr,0].Height-1;
					gr.DrawLine(SmartGrid.GetPen(black), x0, y, GridWidth - 1, y);
				}
				if (ixRowEnd >= 0)
				{
					int y = m_Cells[ixRowEnd,0].Y + m_Cells[ixRowEnd,0].Height-1;
					gr.DrawLine(SmartGrid.GetPen(black), x0, y, GridWidth - 1, y);
				}
			}

			if (ixFirstCol >= 0)
			{
				int x = m_Cells[0,ixFirstCol].X + m_Cells[0,ixFirstCol].Width-1;
				gr.DrawLine(SmartGrid.GetPen(black), x, y0, x, GridHeight-1);
			}
			if (ixColEnd >= 0)
			{
				int x = m_Cells[0,ixColEnd].X + m_Cells[0,ixColEnd].Width-1;
				gr.DrawLine(SmartGrid.GetPen(black), x, y0, x, GridHeight-1);
			}
		}

		internal void Draw(Graphics gr)
		{
			// The order matters: cells paint over the background, lines paint over the cells, and
			// the border goes last.
			DrawBackground(gr);
			DrawCells(gr);
			DrawGrid(gr);

			if (Parent.Border)
			{
				gr.DrawRectangle(SmartGrid.GetPen(Color.Black), 0, 0, m_width-1, m_height-1);
			}
		}

		/// <summary>
		/// Adds the docked items, then items from the scroll position onwards, skipping zero-width
		/// ones, until the running offset passes width. The item that crosses the edge is kept, so
		/// a partly visible item is shown. Example: docked 2 and scroll 3 visit 0, 1, 5, 6 and so
		/// on; with docked 0 the walk starts at the scroll index. The returned offset can exceed
		/// width.
		/// </summary>
		private int ScrollIterateAdder(System.Collections.ArrayList list, System.Collections.IList data, int docked, int scroll, int offset, int width)
		{
			int lim = data.Count;
			for(int i = docked == 0 ? scroll : 0; i < lim; i = (++i == docked) ? i + scroll : i)
			{
				IWidth item = data[i] as IWidth;
				int w = item.GetWidth();
				if (w > 0)
				{
					list.Add(item);
					offset += w;
				}
				if (offset > width)
					break;
			}
			return offset;
		}

		/// <summary>
		/// Maps a model row index to its display row, or -1 when the row is off screen. Example:
		/// with the header shown, 1 docked row and ScrollVPos 3, row 0 maps to 1, rows 1 to 3 give
		/// -1, and row 5 maps to 5 + 1 - 4 + 1 = 3.
		/// </summary>
		private int RowToDisplay(int ix)
		{
			Row row = ix < Parent.Rows.Count ? Parent.Rows[ix] : null;
			// Docked rows sit at a fixed display position, shifted only by the header row. Rows
			// scrolled out above the floating area return -1.
			if (ix < DockedRows)
				ix += Parent.ColumnHeadersVisible ? 1 : 0;
			else if (ix < IndexTopFloating)
				return -1;
			else
				ix += (Parent.ColumnHeadersVisible ? 1 : 0) - IndexTopFloating + DockedRows;
			// Rows of no height take no display row, so the row is looked for from there
			// upwards. Rows beyond the last one built (off the bottom) are not displayed and give
			// -1.
			ix = System.Math.Min(ix, m_Rows.Length - 1);
			while (ix >= 0 && m_Rows[ix] != row)
				ix--;
			return ix;
		}

		/// <summary>
		/// Same mapping for columns, using the row-header column and the horizontal scroll
		/// position.
		/// </summary>
		private int ColumnToDisplay(int ix)
		{
			Column column = ix < Parent.Columns.Count ? Parent.Columns[ix] : null;
			if (ix < DockedColumns)
				ix += Parent.RowHeadersVisible ? 1 : 0;
			else if (ix < IndexLeftFloating)
				return -1;
			else
				ix += (Parent.RowHeadersVisible ? 1 : 0) - IndexLeftFloating + DockedColumns;
			ix = System.Math.Min(ix, m_Columns.Length - 1);
			while (ix >= 0 && m_Columns[ix] != column)
				ix--;
			return ix;
		}


		/// <summary>
		/// Model index of the first display row. It is -1 for the header row; otherwise it is the
		/// first docked row or, without docked rows, the scroll position.
		/// </summary>
		private int IndexTop
		{
			get { return Parent.ColumnHeadersVisible ? -1 : (Parent.DockedRows == 0 ? Parent.ScrollVPos : 0); }
		}

		private int IndexLeft
		{
			get { return Parent.RowHeadersVisible ? -1 : (Parent.DockedColumns == 0 ? Parent.ScrollHPos : 0); }
		}

		private int DockedRows
		{
			get { return Parent.DockedRows; }
		}

		private int DockedColumns
		{
			get { return Parent.DockedColumns; }
		}

		/// <summary>
		/// Model index of the first scrolled row after the docked ones.
		/// </summary>
		private int IndexTopFloating
		{
			get {return Parent.ScrollVPos + DockedRows;}
		}

		private int IndexLeftFloating
		{
			get {return Parent.ScrollHPos + DockedColumns;}
		}


		/// <summary>
		/// Rebuilds the visible layout for an area of the given width and height, starting offset
		/// pixels in. Returns true when the rows fill or overflow the height.
		/// </summary>
		internal bool Create(int offset, int width, int height)
		{
			bool bSizeExceeded = true;
			m_width = width;
			m_height = height;

			m_list.Clear();
			int x = offset;
			if (Parent.RowHeadersVisible)
			{
				m_list.Add(Parent.Columns.HeaderColumn);
				x += Parent.Columns.HeaderColumn.Width;
			}
			int wx = ScrollIterateAdder(m_list, Parent.Columns, Parent.DockedColumns, Parent.ScrollHPos, x, width);
			GridWidth = System.Math.Min(wx, width);
			m_Columns = (Column[])m_list.ToArray(typeof(Column));

			m_list.Clear();
			int y = offset;
			if (Parent.ColumnHeadersVisible)
			{
				m_list.Add(Parent.Rows.HeaderRow);
				y += Parent.Rows.HeaderRow.Height;
			}
			
			int wy = ScrollIterateAdder(m_list, Parent.Rows, Parent.DockedRows, Parent.ScrollVPos, y, height);
			GridHeight = System.Math.Min(wy, height);
			bSizeExceeded = GridHeight >= height;
			m_Rows = (Row[])m_list.ToArray(typeof(Row));

			int cx = m_Columns.Length;
			int cy = m_Rows.Length;
			m_Cells = new Cell[cy,cx];

			int rowY = offset;
			// ixRow tracks the model index of display row i alongside m_Rows. With the header
			// shown and no docked rows it starts at -1; the first increment reaches 0, which
			// equals DockedRows, so it jumps straight to the scroll position.
			int ixRow = IndexTop;
			for(int i = 0; i < cy; i++)
			{
				// Rows of no height were left out by ScrollIterateAdder, and are stepped over
				// here too.
				while (ixRow >= 0 && Parent.Rows[ixRow].Height <= 0)
					if (++ixRow == DockedRows)
						ixRow = IndexTopFloating;
				Row row = m_Rows[i];
				int colX = offset;
				
				bool bSelectedRow = false;
					
                bSelectedRow = Parent.ActiveRowIndex == ixRow;
				
				int ixCol = IndexLeft;
				for(int j = 0; j < cx; j++)
				{
					while (ixCol >= 0 && Parent.Columns[ixCol].Width <= 0)
						if (++ixCol == DockedColumns)
							ixCol = IndexLeftFloating;
					Column col = m_Columns[j];
					
					bool bSelected = false;
					// With FullRowSelect every cell of the active row is selected; otherwise only
					// the cell in the active column is.
					if (bSelectedRow)
						bSelected = Parent.FullRowSelect || Parent.ActiveColumnIndex == ixCol;
					
					Cell cell;
					// The row-header column gets a RowHeaderCell, whose marker follows
					// ActiveRowIndex by itself, so it is given no selection flag.
					if (ixCol == -1)
					{
						cell = new RowHeaderCell(Parent, ixRow, ixCol, colX, rowY, false);
					}
					else
					{
						cell = new Cell(Parent, ixRow, ixCol, colX, rowY, bSelected);
						// Columns with CustomizeCells let the grid's handler replace the cell, and
						// the cell it returns is the one stored and drawn.
						if (col.CustomizeCells)
							cell = Parent.RaiseCustomizeCell(cell);
					}
					
					m_Cells[i,j] = cell;

					colX += col.Width;
					if (++ixCol == DockedColumns)
						ixCol = IndexLeftFloating;
				}
				rowY += row.Height;
				if (++ixRow == DockedRows)
					ixRow = IndexTopFloating;

			}
			return bSizeExceeded;
		}

		/// <summary>
		/// Draws the preview line for the edge picked by BeginResize. The size is the current one
		/// minus the drag delta, at least 2 pixels, and the line stays inside the area. Example: an
		/// 80-pixel column at X 100 with dx -20 puts the line at 200.
		/// </summary>
		internal void DrawDragDrop(Graphics gr, int dx, int dy)
		{
            
			if (m_resizex > -1)
			{
				int x = m_Cells[0,m_resizex].X;
				int w = m_Cells[0,m_resizex].Width - dx;
				if (w < 2)
					w = 2;
				x += w;
				if (x >= m_width)
					x = m_width-1;
				gr.DrawLine(SmartGrid.GetPen(System.Drawing.Color.Black), x, 0, x, m_height);
			}
			else if(m_resizey > -1)
			{
				int y = m_Cells[m_resizey,0].Y;
				int h = m_Cells[m_resizey,0].Height - dy;
				if (h < 2)
					h = 2;
				y += h;
				if (y >= m_height)
					y = m_height-1;
				gr.DrawLine(SmartGrid.GetPen(System.Drawing.Color.Black), 0, y, m_width, y);
			}
		}


		/// <summary>
		/// Only edges in the header row (for columns) or the header column (for rows) start a
		/// resize, within 2 pixels either side of a cell's right or bottom edge. The search runs
		/// from the last item, so the later edge wins when two are within reach. Returns false when
		/// nothing is hit or there are no cells.
		/// </summary>
		internal bool BeginResize(int xs, int ys)
		{
			if (m_Cells == null || m_Cells.Length < 1)
				return false;

			if (Parent.ColumnHeadersVisible && ys < m_Cells[0,0].Height)
			{
				for(int i = m_Columns.Length-1; i >= 0; i--)
				{
					if ((m_Cells[0,i].X + m_Cells[0,i].Width - 2 <= xs) && (m_Cells[0,i].X + m_Cells[0,i].Width + 2 >= xs))
					{
						m_resizex = i;
						m_resizey = -1;
						return true;
					}
				}
			}
			else if (Parent.RowHeadersVisible && xs < m_Cells[0,0].Width)
			{
				for(int i = m_Rows.Length-1; i >= 0; i--)
				{
					if ((m_Cells[i,0].Y + m_Cells[i,0].Height - 2 <= ys) && (m_Cells[i,0].Y + m_Cells[i,0].Height + 2 >= ys))
					{
						m_resizex = -1;
						m_resizey = i;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Writes the new size to the Column or Row itself, so it lasts beyond the next Create, and
		/// clears the resize state so DrawDragDrop stops drawing. Sizes are at least 2 pixels; a
		/// column is cut to end at the area edge, and a row one pixel before it.
		/// </summary>
		internal bool FinishResize(int dx, int dy)
		{
			if (m_resizex > -1)
			{
				int x = m_Cells[0,m_resizex].X;
				int w = m_Cells[0,m_resizex].Width - dx;
				if (w < 2)
					w = 2;

				if (x + w >= m_width)
					w = m_width - x;
				m_Cells[0,m_resizex].Column.Width = w;
			}
			else if(m_resizey > -1)
			{
				int y = m_Cells[m_resizey,0].Y;
				int h = m_Cells[m_resizey,0].Height - dy;
				if (h < 2)
					h = 2;
				if (y + h >= m_height)
					h = m_height - y - 1;
				m_Cells[m_resizey,0].Row.Height = h;
			}
			m_resizex = -1;
			m_resizey = -1;
			return true;
		}

		/// <summary>
		/// Moves the selection flags on the held cells when the active cell changes, translating
		/// model indices to display positions. Old or new cells that are off screen are skipped,
		/// and while the grid is Dirty the cells are left untouched.
		/// </summary>
		internal bool ActiveCellChanged(int ixOldRow, int ixOldColumn, int ixNewRow, int ixNewColumn)
		{
			if (Parent.Dirty)
				return true;
			if (Parent.FullRowSelect)
			{
				ixOldRow = RowToDisplay(ixOldRow);
				if (ixOldRow >= 0)
				{
					// Every display column is cleared, including the row-header cell.
					for(int i = m_Columns.Length-1; i >= 0; i--)
					{
						Cell cell = m_Cells[ixOldRow, i];
						cell.Selected = false;
					}
				}
				ixNewRow = RowToDisplay(ixNewRow);
				if (ixNewRow >= 0)
				{
					for(int i = m_Columns.Length-1; i >= 0; i--)
					{
						Cell cell = m_Cells[ixNewRow, i];
						cell.Selected = true;
					}
				}
			}
			else
			{
				ixOldRow = RowToDisplay(ixOldRow);
				ixOldColumn = ColumnToDisplay(ixOldColumn);
				if(ixOldRow >= 0 && ixOldColumn >= 0)
				{
					Cell cell = m_Cells[ixOldRow, ixOldColumn];
					cell.Selected = false;
				}
					
				ixNewRow = RowToDisplay(ixNewRow);
				ixNewColumn = ColumnToDisplay(ixNewColumn);
				if(ixNewRow >= 0 && ixNewColumn >= 0)
				{
					Cell cell = m_Cells[ixNewRow, ixNewColumn];
					cell.Selected = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null outside the laid-out area. Otherwise it scans rows and columns from the end
		/// for the first one whose top or left edge is not past the point. The scan stops at index
		/// 0, so a point before the first cell's origin maps to the first row or column.
		/// </summary>
		public Cell GetCellAtPoint(int x, int y)
		{
			if (m_Cells == null)
				return null;
			if (x >= GridWidth || y >= GridHeight)
				return null;

			int i;
			for(i = m_Rows.Length - 1; i > 0; i--)
			{
				if (m_Cells[i,0].Y <= y)
					break;
			}
			int j;
			for(j = m_Columns.Length-1; j > 0; j--)
			{
				if (m_Cells[0,j].X <= x)
					break;
			}
			return m_Cells[i,j];
		}

		/// <summary>
		/// Takes model indices. A displayed cell comes back as the held instance, so changes to it
		/// show on screen. Any other cell, or any cell while Dirty, comes back as a new
		/// unpositioned Cell that is not part of the layout.
		/// </summary>
		public Cell this[int iRow, int iColumn]
		{
			get 
			{
				if (!Parent.Dirty)
				{
					int rowIx = RowToDisplay(iRow);
					int colIx = ColumnToDisplay(iColumn);
					if (rowIx >= 0 && colIx >= 0)
						return m_Cells[rowIx, colIx];
				}
				return new Cell(Parent, iRow, iColumn);
			}
		}
	}
}
