/*
 * Drives a SmartGrid on a real form and checks it three ways: through pixels of a rendered bitmap,
 * through its cell model, and through mouse and key input sent by xdotool. xUnit creates a new
 * instance for each test, so each test gets a fresh form and grid from the constructor and
 * releases them in Dispose. After any step that needs the message loop, such as showing the form
 * or sending input, the helpers pump queued messages before the test asserts. Pixel coordinates in
 * the tests are grid client coordinates, worked out from the fixed border, header, row and column
 * sizes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Renvaren.Controls.SmartGrid;
using Xunit;

namespace Renvaren.Tests
{
	/// <summary>
	/// Each test shows the grid on a form under Xvfb. Mouse and keys come from xdotool, as from a
	/// user. The grid is 300 x 200 with a 1-pixel border, 20-pixel header, 16-pixel rows and
	/// 75-pixel columns.
	/// </summary>
	public class SmartGridTests : IDisposable
	{
		Form form = new Form();
		SmartGrid grid = new SmartGrid();

		public SmartGridTests()
		{
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(0, 0);
			// The 300 x 200 client size is what every pixel coordinate in the tests assumes.
			form.ClientSize = new Size(300, 200);
			grid.Dock = DockStyle.Fill;
			form.Controls.Add(grid);
		}

		public void Dispose()
		{
			// KeyNavigation is static and outlives the instance, so it is reset here; otherwise a
			// later test would inherit arrow-key navigation.
			SmartGrid.KeyNavigation = false;
			form.Dispose();
		}

		static void Pump()
		{
			// Fifteen rounds of DoEvents with a 10 ms sleep give about 150 ms for paint, layout
			// and input messages to be handled, including messages that arrive after the first
			// round.
			for (int i = 0; i < 15; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		void ShowForm()
		{
			form.Show();
			Pump();
		}

		void Xdo(string args)
		{
			// Waiting for xdotool to exit means all of its events have been sent before the pump
			// handles them.
			Process.Start("xdotool", args).WaitForExit();
			Pump();
		}

		string At(int x, int y)
		{
			// xdotool moves the pointer in screen coordinates, so the grid point is converted
			// first; the returned text is meant to be joined with further xdotool commands.
			Point p = grid.PointToScreen(new Point(x, y));
			return "mousemove " + p.X + " " + p.Y;
		}

		Bitmap Paint()
		{
			Bitmap bitmap = new Bitmap(grid.Width, grid.Height);
			// DrawToBitmap renders the grid the way it paints itself, so assertions can read
			// colours without capturing the screen.
			grid.DrawToBitmap(bitmap, new Rectangle(0, 0, grid.Width, grid.Height));
			return bitmap;
		}

		static int Pixel(Bitmap bitmap, int x, int y)
		{
			return bitmap.GetPixel(x, y).ToArgb();
		}

		/// <summary>Columns bound by position; row i holds i, "r" + i and i * 1.5.</summary>
		void Fill(int rows, int columns = 3)
		{
			// The row arrays hold six values, so at most six columns have data.
			for (int c = 0; c < columns; c++)
				grid.Columns.Add(new Column(75, "C" + c, ""));
			for (int i = 0; i < rows; i++)
				grid.Rows.Add(new Row(new object[] { i, "r" + i, i * 1.5, i, i, i }));
		}

		static Style NewStyle(string name, Color back)
		{
			Style style = new Style();
			style.Name = name;
			style.BackColor = back;
			return style;
		}

		[Fact]
		public void DisplaysHeaderCellsGridLinesAndBorder()
		{
			Fill(3);
			Style money = new Style();
			money.Name = "Money";
			money.FormatString = "{0:0.00}$";
			grid.Styles.Add(money);
			grid.Columns[2].Style = "Money";
			grid.Columns[2].AlternatingStyle = "Money";
			grid.RowHeadersVisible = true;
			grid.GridLineColor = Color.Red;
			grid.HeaderBackColor = Color.Green;
			grid.BackColor = Color.White;
			grid.AlternatingBackColor = Color.Yellow;
			grid.BackgroundColor = Color.Blue;
			ShowForm();

			Bitmap b = Paint();
			// With row headers on, x 0 is the border, x 1..12 the row header and x 13..87 column
			// 0, with its grid line at 87. The header covers y 1..20, row 0 covers 21..36 with its
			// line at 36, and row 1 covers 37..52. So (80,30) is in row 0, (80,45) in the
			// alternating row 1, and (280,150) lies past the last column and row.
			Assert.Equal(Color.Black.ToArgb(), Pixel(b, 0, 0));
			Assert.Equal(Color.Green.ToArgb(), Pixel(b, 80, 3));
			Assert.Equal(Color.Green.ToArgb(), Pixel(b, 5, 30));
			Assert.Equal(Color.White.ToArgb(), Pixel(b, 80, 30));
			Assert.Equal(Color.Yellow.ToArgb(), Pixel(b, 80, 45));
			Assert.Equal(Color.Red.ToArgb(), Pixel(b, 50, 36));
			Assert.Equal(Color.Red.ToArgb(), Pixel(b, 87, 30));
			Assert.Equal(Color.Blue.ToArgb(), Pixel(b, 280, 150));

			// Row 1's third value, 1 * 1.5, goes through "{0:0.00}$" as "1.50$"; row index -1
			// addresses the header.
			Assert.Equal("r1", grid.Cells[1, 1].Text);
			Assert.Equal("1.50$", grid.Cells[1, 2].Text);
			Assert.Equal("C2", grid.Cells[-1, 2].Text);
		}

		[Fact]
		public void BindsToADataTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name");
			table.Columns.Add("N", typeof(int));
			for (int i = 0; i < 5; i++)
				table.Rows.Add("n" + i, i);
			grid.Columns.Add(new Column(75, "Name", "Name"));
			grid.Columns.Add(new Column(75, "N", "N"));
			ShowForm();
			// Once the data source is set, the grid's rows follow the table's additions and
			// deletions.
			grid.DataSource = table;

			Assert.Equal(5, grid.Rows.Count);
			Assert.Equal("n3", grid.Cells[3, 0].Text);
			table.Rows.Add("added", 5);
			Assert.Equal(6, grid.Rows.Count);
			// Deleting table row 0 removes it from the grid, so the first grid row now shows "n1".
			table.Rows[0].Delete();
			Assert.Equal(5, grid.Rows.Count);
			Assert.Equal("n1", grid.Cells[0, 0].Text);

			// The grid and the table's CurrencyManager share the current position both ways:
			// activating a cell moves Position, and moving Position moves the active row.
			CurrencyManager manager = (CurrencyManager)grid.BindingContext[table];
			grid.ActivateCell(3, 1);
			Assert.Equal(3, manager.Position);
			manager.Position = 1;
			Assert.Equal(1, grid.ActiveRowIndex);
		}

		[Fact]
		public void LoadsFromADatabaseCommand()
		{
			string file = Harness.NewFolder() + "grid.db";
			SqliteConnection connection = new SqliteConnection("Data Source=" + file);
			connection.Open();
			IDbCommand insert = connection.CreateCommand();
			insert.CommandText = "CREATE TABLE items (id INTEGER, name TEXT)";
			insert.ExecuteNonQuery();
			insert.CommandText = "INSERT INTO items VALUES (@id, @name)";
			insert.Parameters.Add(new SqliteParameter("@id"));
			insert.Parameters.Add(new SqliteParameter("@name"));
			// The delegate reuses the one parameterized insert, so add(40) later appends a row
			// through the same command.
			Action<int> add = delegate (int i)
			{
				((SqliteParameter)insert.Parameters[0]).Value = i;
				((SqliteParameter)insert.Parameters[1]).Value = "name" + i;
				insert.ExecuteNonQuery();
			};
			for (int i = 0; i < 40; i++)
				add(i);
			connection.Close();

			IDbCommand select = connection.CreateCommand();
			select.CommandText = "SELECT id, name FROM items ORDER BY id";
			// With no command set, LoadData loads nothing.
			grid.LoadData(false);
			Assert.Empty(grid.Rows);

			grid.DbConnector.Command = select;
			// LoadData(true) builds the columns from the query's field names and loads all 40
			// rows; the connection it found closed is closed again afterwards.
			grid.LoadData(true);
			Assert.Equal(new[] { "id", "name" }, grid.Columns.Cast<Column>().Select(c => c.HeaderText));
			Assert.Equal(40, grid.Rows.Count);
			Assert.Equal("name7", grid.Cells[7, 1].Text);
			Assert.Equal(ConnectionState.Closed, connection.State);

			connection.Open();
			add(40);
			// Reload keeps the two existing columns instead of adding them again, and it leaves a
			// connection that was already open still open.
			grid.Reload();
			Assert.Equal(41, grid.Rows.Count);
			Assert.Equal(2, grid.Columns.Count);
			Assert.Equal(ConnectionState.Open, connection.State);
			connection.Close();

			grid.DelayLoad = true;
			// With DelayLoad set, Reload loads only part of the 41 rows and keeps its connector
			// open. Turning DelayLoad off reads the rest and closes the connector, which returns
			// the connection to its closed state.
			grid.Reload();
			Assert.InRange(grid.Rows.Count, 13, 40);
			Assert.True(grid.DbConnector.IsOpen);
			grid.DelayLoad = false;
			Assert.Equal(41, grid.Rows.Count);
			Assert.False(grid.DbConnector.IsOpen);
			Assert.Equal(ConnectionState.Closed, connection.State);
		}

		[Fact]
		public void StylesFollowTheirPrecedence()
		{
			Fill(4);
			grid.Styles.Add(NewStyle("N", Color.Red));
			grid.Styles.Add(NewStyle("A", Color.Green));
			grid.Styles.Add(NewStyle("S", Color.Blue));
			grid.Styles.Add(NewStyle("H", Color.Orange));
			Column column = grid.Columns[0];
			column.Style = "N";
			column.AlternatingStyle = "A";
			column.SelectionStyle = "S";
			column.HeaderStyle = "H";
			grid.Columns[1].Style = "Missing";
			grid.Styles["N"].FormatString = "<{0:000}>";
			grid.Styles["N"].TextAlignment = Alignment.MiddleRight;
			grid.AlternatingBackColor = Color.Yellow;
			ShowForm();
			grid.ActivateCell(3, 0);

			// Rows 0 and 2 take N, row 1 takes the alternating A, the active row 3 takes the
			// selection style S, and the header takes H. Column 1 names a style that does not
			// exist, so it falls back to the style whose name is empty.
			Assert.Equal("H", grid.Cells[-1, 0].Style.Name);
			Assert.Equal("N", grid.Cells[2, 0].Style.Name);
			Assert.Equal("A", grid.Cells[1, 0].Style.Name);
			Assert.Equal("S", grid.Cells[3, 0].Style.Name);
			Assert.Equal("", grid.Cells[0, 1].Style.Name);
			// Row 2's value 2 goes through "<{0:000}>" as "<002>".
			Assert.Equal("<002>", grid.Cells[2, 0].Text);

			Bitmap b = Paint();
			// Without row headers, column 0 covers x 1..75 and column 1 covers 76..150. y 3 is in
			// the header, 30 in row 0, 45 in row 1 and 75 in row 3 (69..84). At (140,45), column 1
			// has no valid style, so it shows the grid's AlternatingBackColor.
			Assert.Equal(Color.Orange.ToArgb(), Pixel(b, 40, 3));
			Assert.Equal(Color.Red.ToArgb(), Pixel(b, 3, 30));
			Assert.Equal(Color.Green.ToArgb(), Pixel(b, 3, 45));
			Assert.Equal(Color.Blue.ToArgb(), Pixel(b, 3, 75));
			Assert.Equal(Color.Yellow.ToArgb(), Pixel(b, 140, 45));
			// Right-aligned text leaves the left half of the red cell plain.
			int[] dark = Enumerable.Range(2, 72).Where(x => Pixel(b, x, 29) != Color.Red.ToArgb()).ToArray();
			Assert.NotEmpty(dark);
			Assert.True(dark.Min() > 30);

			// A style put in another's place redraws the grid when it changes; its name stays unique.
			Style purple = NewStyle("A", Color.Black);
			// Putting a style named "A" into the slot that already holds "A" is allowed, because
			// no other entry has that name.
			grid.Styles[grid.Styles.IndexOf("A")] = purple;
			Paint();
			// The grid now draws from the replacement instance, so changing its BackColor shows in
			// the next rendering.
			purple.BackColor = Color.Purple;
			Assert.Equal(Color.Purple.ToArgb(), Pixel(Paint(), 3, 45));
			// Slot 0 holds a different style, so putting another "A" there would give two entries
			// with one name, and the set throws.
			Assert.Throws<ArgumentException>(() => grid.Styles[0] = NewStyle("A", Color.Black));

			Assert.Throws<ArgumentException>(() => grid.Styles.Add(NewStyle("N", Color.Black)));
			Style unnamed = new Style();
			grid.Styles.Add(unnamed);
			// A style added without a name is given a generated, non-empty one and can be looked
			// up by it.
			Assert.NotEqual("", unnamed.Name);
			Assert.Same(unnamed, grid.Styles[unnamed.Name]);
		}

		[Fact]
		public void MouseAndKeysSelectCells()
		{
			Fill(5);
			ShowForm();
			int changed = 0;
			Cell clicked = null, header = null;
			grid.SelectionChanged += delegate { changed++; };
			grid.CellClick += delegate (object sender, CellEventArgs e) { clicked = e.Cell; };
			grid.HeaderClick += delegate (object sender, CellEventArgs e) { header = e.Cell; };

			// y 21 + 32 + 5 = 58 falls in row 2 (53..68), and x 100 falls in column 1 (76..150).
			Xdo(At(100, 21 + 32 + 5) + " click 1");
			Assert.Equal(2, grid.ActiveRowIndex);
			Assert.Equal(1, grid.ActiveColumnIndex);
			Assert.Equal(1, changed);
			Assert.Equal(2, clicked.RowIndex);
			// Without FullRowSelect, only the clicked cell is selected.
			Assert.True(grid.Cells[2, 1].Selected && !grid.Cells[2, 0].Selected);

			// y 10 is inside the header, and x 180 lies in column 2 (151..225).
			Xdo(At(180, 10) + " click 1");
			Assert.True(header.Header);
			Assert.Equal(2, header.ColumnIndex);

			grid.ActivateCell(3, 1);
			// With KeyNavigation off, the arrow key leaves the active row at 3.
			Xdo("key Down");
			Assert.Equal(3, grid.ActiveRowIndex);
			SmartGrid.KeyNavigation = true;
			// Starting at row 3, column 1: Down reaches the last row 4, Right reaches the last
			// column 2, and the extra Right and Down moves stop at those edges.
			Xdo("key Down Right Right Down Down");
			Assert.Equal(4, grid.ActiveRowIndex);
			Assert.Equal(2, grid.ActiveColumnIndex);
			// Up returns to row 3, and the three Left moves pass column 1 and stop at column 0.
			Xdo("key Up Left Left Left");
			Assert.Equal(3, grid.ActiveRowIndex);
			Assert.Equal(0, grid.ActiveColumnIndex);
			clicked = null;
			// Return raises CellClick for the active cell.
			Xdo("key Return");
			Assert.Equal(3, clicked.RowIndex);

			grid.FullRowSelect = true;
			// Turning FullRowSelect on extends the selection to every cell of the active row and
			// to no other row.
			Assert.True(grid.Cells[3, 2].Selected && !grid.Cells[2, 2].Selected);
		}

		[Fact]
		public void CustomizeCellChangesWhatTheCellShows()
		{
			Fill(3);
			// Column 2 is not customized, so row 1 there keeps its own text "1.5" even though the
			// handler does not check the column.
			grid.Columns[1].CustomizeCells = true;
			Bitmap image = new Bitmap(4, 4);
			grid.CustomizeCell += delegate (object sender, CustomizeCellEventArgs e)
			{
				if (e.Cell.RowIndex != 1)
					return;
				e.Cell.Text = "custom";
				e.Cell.Style = NewStyle("", Color.Red);
				e.Cell.Image = image;
			};
			ShowForm();

			Assert.Equal("custom", grid.Cells[1, 1].Text);
			Assert.Same(image, grid.Cells[1, 1].Image);
			Assert.Equal("r0", grid.Cells[0, 1].Text);
			Assert.Equal("1.5", grid.Cells[1, 2].Text);
			// (140,45) is column 1, row 1, painted with the handler's red style.
			Assert.Equal(Color.Red.ToArgb(), Pixel(Paint(), 140, 45));
		}

		[Fact]
		public void DraggingAnEdgeResizes()
		{
			Fill(3);
			grid.RowHeadersVisible = true;
			ShowForm();
			Paint();

			// The first column's header edge is at 1 + 12 + 75 = 88.
			Xdo(At(88, 10) + " mousedown 1 " + At(108, 10) + " mouseup 1");
			// Dragging the edge 20 pixels to the right widens the column from 75 to 95.
			Assert.Equal(95, grid.Columns[0].Width);
			// The first row's edge in the row header is at 21 + 16 = 37.
			Xdo(At(5, 37) + " mousedown 1 " + At(5, 47) + " mouseup 1");
			// Dragging 10 pixels down makes the row 16 + 10 = 26 high.
			Assert.Equal(26, grid.Rows[0].Height);

			grid.AllowResize = false;
			// x 108 is the widened column's edge (1 + 12 + 95); with AllowResize off, the drag
			// leaves the width at 95.
			Xdo(At(108, 10) + " mousedown 1 " + At(130, 10) + " mouseup 1");
			Assert.Equal(95, grid.Columns[0].Width);
		}

		[Fact]
		public void ScrollsWithDockedRowsInPlace()
		{
			// Six 75-pixel columns (450) exceed the 300-pixel width, and 50 rows of 16 pixels
			// exceed the height, so both scroll bars show.
			Fill(50, 6);
			grid.DockedRows = 1;
			ShowForm();
			Paint();
			Assert.True(grid.ScrollVVisible);
			Assert.True(grid.ScrollHVisible);

			// EnsureVisible scrolls just far enough to show row 40 and column 5.
			grid.EnsureVisible(40, 5);
			Assert.InRange(grid.ScrollVPos, 30, 39);
			Assert.True(grid.ScrollHPos > 0);
			Paint();
			// The docked row 0 stays in the first band (y 21..36) whatever the scroll; the band
			// below it shows the first scrolled row, ScrollVPos + 1.
			Assert.Equal(0, grid.GetCellAtPoint(new Point(20, 26)).RowIndex);
			Assert.Equal(grid.ScrollVPos + 1, grid.GetCellAtPoint(new Point(20, 42)).RowIndex);
			Assert.Equal("r0", grid.Cells[0, 1].Text);

			grid.Focus();
			// One notch scrolls the system's wheel lines; more notches stop at the top.
			int top = grid.ScrollVPos;
			// In X11, button 4 is one notch of the wheel turned upward.
			Xdo(At(100, 100) + " click 4");
			Assert.Equal(top - SystemInformation.MouseWheelScrollLines, grid.ScrollVPos);
			Xdo("click --repeat 20 4");
			Assert.Equal(0, grid.ScrollVPos);
			Paint();
			// At the top, the band below the docked row shows row 1.
			Assert.Equal(1, grid.GetCellAtPoint(new Point(20, 42)).RowIndex);
		}

		[Fact]
		public void MapsCellsWithoutHeadersAndAroundHiddenOnes()
		{
			// Rows and columns of no size take no place on the screen.
			Fill(10, 4);
			grid.Rows[1].Height = 0;
			grid.Columns[1].Width = 0;
			ShowForm();
			Paint();
			// With row 1 and column 1 of zero size, x 100 falls in column 2 (76..150) and y 45 in
			// row 2 (37..52). Row 2's third value is 2 * 1.5, shown as "3".
			Cell cell = grid.GetCellAtPoint(new Point(100, 45));
			Assert.Equal(new[] { 2, 2 }, new[] { cell.RowIndex, cell.ColumnIndex });
			Assert.Same(cell, grid.Cells[2, 2]);
			Assert.Equal("3", cell.Text);

			// Without headers, a grid scrolled both ways shows row 1 and column 1 first.
			form.Controls.Remove(grid);
			// A fresh grid replaces the first one on the shown form, so this half starts from
			// default settings.
			grid = new SmartGrid();
			grid.Dock = DockStyle.Fill;
			form.Controls.Add(grid);
			Fill(50, 6);
			grid.ColumnHeadersVisible = false;
			grid.SelectionBackColor = Color.Blue;
			Paint();
			// Without a header, rows start at y 1. Scrolled by one row and one column, row 3
			// covers y 33..48 and column 2 covers x 76..150.
			grid.ScrollVPos = 1;
			grid.ScrollHPos = 1;
			Paint();
			Assert.Equal("4.5", grid.Cells[3, 2].Text);
			grid.ActivateCell(3, 2);
			Bitmap b = Paint();
			// (100,41) lies in the active cell at row 3, column 2, drawn in the selection colour;
			// (30,25) lies in row 2, column 1, which is not selected.
			Assert.Equal(Color.Blue.ToArgb(), Pixel(b, 100, 41));
			Assert.NotEqual(Color.Blue.ToArgb(), Pixel(b, 30, 25));
		}

		[Fact]
		public void DrawsImagesByIndex()
		{
			// Image 0 is red and image 1 is blue.
			ImageList images = new ImageList();
			images.ColorDepth = ColorDepth.Depth24Bit;
			images.ImageSize = new Size(8, 8);
			foreach (Color color in new[] { Color.Red, Color.Blue })
			{
				Bitmap bitmap = new Bitmap(8, 8);
				using (Graphics g = Graphics.FromImage(bitmap))
					g.Clear(color);
				images.Images.Add(bitmap);
			}
			Style left = new Style();
			left.Name = "Left";
			left.ImagePosition = ImagePosition.Left;
			left.ImageAlignment = Alignment.TopLeft;
			grid.Styles.Add(left);
			Column column = new Column(75, "Name", "name");
			column.ImageList = images;
			column.ImageMember = "kind";
			column.Style = "Left";
			column.AlternatingStyle = "Left";
			grid.Columns.Add(column);
			// The mapping names the row values, so the data member "name" and the image member
			// "kind" each pick their value by name.
			Mapping map = new Mapping(new[] { "name", "kind" });
			grid.Rows.Add(new Row(new object[] { "first", 1 }, map));
			grid.Rows.Add(new Row(new object[] { "second", 0 }, map));
			ShowForm();

			Bitmap b = Paint();
			// Row 0's kind 1 draws the blue image at the top left of its cell, which starts at y
			// 21; row 1's kind 0 draws the red image 16 pixels lower.
			Assert.Equal(Color.Blue.ToArgb(), Pixel(b, 4, 24));
			Assert.Equal(Color.Red.ToArgb(), Pixel(b, 4, 40));
			Assert.NotNull(grid.Cells[1, 0].Image);
		}

		[Fact]
		public void LayoutXmlRoundTrips()
		{
			// The grid and the image list sit in a container under names, and the saved layout
			// refers to the image list by its name.
			Container container = new Container();
			ImageList images = new ImageList();
			images.Images.Add(new Bitmap(16, 16));
			container.Add(images, "images");
			container.Add(grid, "grid");
			Style money = NewStyle("Money", Color.Yellow);
			money.FormatString = "{0:0.00}";
			money.TextAlignment = Alignment.MiddleRight;
			money.Font = new Font("Arial", 10, FontStyle.Bold);
			grid.Styles.Add(money);
			grid.Columns.Add(new Column(90, "Name", "name"));
			Column price = new Column(50, "Price", "price");
			price.Style = "Money";
			price.ImageList = images;
			price.ImageMember = "kind";
			price.CustomizeCells = true;
			price.GridLine = false;
			price.Alignment = Alignment.MiddleRight;
			grid.Columns.Add(price);
			// Clone also copies GridLine and Alignment.
			Column clone = price.Clone();
			Assert.False(clone.GridLine);
			Assert.Equal(Alignment.MiddleRight, clone.Alignment);
			grid.GridLines = false;
			grid.DockedColumns = 1;
			grid.HeaderBackColor = Color.Green;
			string file = Harness.NewFolder() + "layout.xml";
			grid.SaveXml(file);

			// The copy has its own container with an ImageList under the same name "images".
			// Loading binds the Price column to that list and fills it with the saved image.
			SmartGrid copy = new SmartGrid();
			ImageList copyImages = new ImageList();
			Container other = new Container();
			other.Add(copyImages, "images");
			other.Add(copy, "copy");
			copy.LoadXml(file);

			Style style = copy.Styles["Money"];
			Assert.Equal("{0:0.00}", style.FormatString);
			Assert.Equal(Alignment.MiddleRight, style.TextAlignment);
			Assert.Equal(Color.Yellow.ToArgb(), style.BackColor.ToArgb());
			Assert.Equal(money.Font, style.Font);
			Assert.Equal(2, copy.Columns.Count);
			Column column = copy.Columns[1];
			Assert.Equal(new object[] { 50, "Price", "price", "Money", "kind", true }, new object[] { column.Width, column.HeaderText, column.DataMember, column.Style, column.ImageMember, column.CustomizeCells });
			Assert.Same(copyImages, column.ImageList);
			Assert.Single(copyImages.Images.Cast<Image>());
			Assert.False(copy.GridLines);
			Assert.Equal(1, copy.DockedColumns);
			Assert.Equal(Color.Green.ToArgb(), copy.HeaderBackColor.ToArgb());
			Assert.Equal(90, copy.Columns[0].Width);
		}
	}
}
