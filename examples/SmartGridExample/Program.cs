/*
 * Builds a window whose docked SmartGrid shows four product rows, with the third column drawn in a
 * named style that formats and right-aligns prices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.Controls.SmartGrid;

namespace SmartGridExample
{
	/// <summary>
	/// A form with a SmartGrid: three columns, a named style with a price format, and a few rows.
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form();
			form.Text = "SmartGrid example";
			form.ClientSize = new Size(320, 180);

			SmartGrid grid = new SmartGrid();
			grid.Dock = DockStyle.Fill;
			grid.AlternatingBackColor = Color.LightYellow;

			Style price = new Style();
			price.Name = "Price";
			price.FormatString = "{0:0.00} EUR";
			price.TextAlignment = Alignment.MiddleRight;
			price.ForeColor = Color.DarkBlue;
			grid.Styles.Add(price);

			grid.Columns.Add(new Column(120, "Product", ""));
			grid.Columns.Add(new Column(60, "Count", ""));
			Column column = new Column(100, "Price", "");
			// Style and AlternatingStyle refer to the style by its Name string, so both must match
			// "Price" exactly.
			column.Style = "Price";
			column.AlternatingStyle = "Price";
			grid.Columns.Add(column);

			// Values follow the column order: product name, count, then the price shown under the
			// Price style.
			grid.Rows.Add(new Row(new object[] {"Apples", 12, 1.5}));
			grid.Rows.Add(new Row(new object[] {"Pears", 7, 2.25}));
			grid.Rows.Add(new Row(new object[] {"Plums", 30, 0.8}));
			grid.Rows.Add(new Row(new object[] {"Cherries", 250, 12.0}));

			form.Controls.Add(grid);
			Application.Run(form);
		}
	}
}
