/*
 * Holds formatting settings for a grid cell: format string, colors, font, and text and image
 * alignment and sizing. Every setter that actually changes a value raises the internal Changed
 * event. Name is the exception, since it never raises it. Format turns cell data into display text
 * using FormatString.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Renvaren.Controls.SmartGrid.Design;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// Style for SmartGrid cell.
	/// </summary>
	[TypeConverter(typeof(StyleConverter))]
	public class Style
	{
		public const string DefaultName = "";

		//DATA
		private string m_FormatString = null;
		//DESIGN
		private string m_Name = "";
		//IMAGE
		private ImagePosition m_ImagePosition = ImagePosition.None;
		private Color m_BackColor = Color.Transparent;
		private Color m_ForeColor = Color.Transparent;
		/// <summary>
		/// Starts as the SmartGrid.DefaultFont instance. The copy constructor shares the same Font
		/// object rather than creating a new one.
		/// </summary>
		private Font m_Font = SmartGrid.DefaultFont;
		private Alignment m_TextAlignment = Alignment.Default;
		private Color m_TransparentColor = Color.Transparent;
		private bool m_AutoTransparent = false;
		private bool m_AutoResize = false;
		private Alignment m_ImageAlignment = Alignment.Default;

		internal event EventHandler Changed;

		#region Constructor - Dispose
		/// <summary>
		/// Create new style.
		/// </summary>
		public Style()
		{
		}

		/// <summary>
		/// Clone style.
		/// </summary>
		/// <param name="style"></param>
		public Style(Style style)
		{
			m_FormatString = style.m_FormatString;

			// Clones are unnamed. Changed subscribers are not carried over either, since the event
			// is never assigned here.
			m_Name = "";

			m_ImagePosition = style.m_ImagePosition;
			m_BackColor = style.m_BackColor;
			m_ForeColor = style.m_ForeColor;
			m_Font = style.m_Font;
			m_TextAlignment = style.m_TextAlignment;
			m_TransparentColor = style.m_TransparentColor;
			m_AutoTransparent = style.m_AutoTransparent;
			m_AutoResize = style.m_AutoResize;
			m_ImageAlignment = style.m_ImageAlignment;
		}

		/// <summary>
		/// Base style clone.
		/// </summary>
		/// <returns></returns>
		public virtual Style Clone()
		{
			return new Style(this);
		}

		#endregion

		protected void OnStyleChanged()
		{
			// Changed is null when nobody has subscribed, so the check avoids invoking a null
			// delegate.
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		#region Design
		[	Category("Design"), 
		DefaultValue("")]
		public string Name
		{
			get { return m_Name; }
			set
			{
				// Null is stored as "", so Name is never null. Renaming raises no Changed event.
				if (value == null) value = "";

				m_Name = value;
			}
		}
		#endregion

		#region Text

		[	Category("Text"),
		DefaultValue("{0}")]
		public string FormatString
		{
			get { return m_FormatString ?? "{0}"; }
			set
			{
				// "{0}" is stored as null, the same state as unset, and the getter reports "{0}"
				// in both cases. Setting "{0}" on an unset style therefore raises nothing.
				if (value == "{0}") value = null;

				if (m_FormatString != value)
				{
					m_FormatString = value;
					OnStyleChanged();
				}
			}
		}

		#endregion

		#region Image

		[	Category("Image"),
		DefaultValue(typeof(ImagePosition), "None")]
		public ImagePosition ImagePosition
		{
			get { return m_ImagePosition; }
			set
			{
				if (value != m_ImagePosition)
				{
					m_ImagePosition = value;
					OnStyleChanged();
				}
			}
		}
		#endregion

		#region Background
		[	Category("Background"),
		DefaultValue(typeof(Color), "Transparent")]
		public Color BackColor
		{
			get { return m_BackColor; }
			set
			{
				if (value != m_BackColor)
				{
					m_BackColor = value;
					OnStyleChanged();
				}
			}
		}
		#endregion

		#region Text
		[	Category("Text"),
		DefaultValue(typeof(Color), "Transparent")]
		public Color ForeColor
		{
			get { return m_ForeColor; }
			set
			{
				if (value != m_ForeColor)
				{
					m_ForeColor = value;
					OnStyleChanged();
				}
			}
		}

		[	Category("Text"),
		DefaultValue(typeof(Font), "Tahoma, 8pt")]
		public Font Font
		{
			get { return m_Font; }
			set
			{
				if (value != m_Font)
				{
					m_Font = value;
					OnStyleChanged();
				}
			}
		}

		[	Category("Text"),
		DefaultValue(Alignment.Default)]
		public Alignment TextAlignment
		{
			get { return m_TextAlignment; }
			set
			{
				if (value != m_TextAlignment)
				{
					m_TextAlignment = value;
					OnStyleChanged();
				}
			}
		}
		#endregion

		#region Image

		[	Category("Image"),
		DefaultValue(typeof(Color), "Transparent")]
		public Color TransparentColor
		{
			get { return m_TransparentColor; }
			set
			{
				if (value != m_TransparentColor)
				{
					m_TransparentColor = value;
					OnStyleChanged();
				}
			}
		}

		[	Category("Image"),
		DefaultValue(false)]
		public bool AutoTransparent
		{
			get { return m_AutoTransparent; }
			set
			{
				if (value != m_AutoTransparent)
				{
					m_AutoTransparent = value;
					OnStyleChanged();
				}
			}
		}

		[	Category("Image"),
		DefaultValue(false)]
		public bool AutoResize
		{
			get { return m_AutoResize; }
			set
			{
				if (value != m_AutoResize)
				{
					m_AutoResize = value;

					OnStyleChanged();
				}
			}
		}

		[	Category("Image"),
		DefaultValue(Alignment.Default)]
		public Alignment ImageAlignment
		{
			get { return m_ImageAlignment; }
			set
			{
				if (value != m_ImageAlignment)
				{
					m_ImageAlignment = value;
					OnStyleChanged();
				}
			}
		}
		#endregion

		protected internal virtual string Format(object data)
		{
			// With no format string, data goes through Convert.ToString, which turns null into "".
			// Otherwise String.Format is used. For example, "{0:N2}" with 3.5 gives "3.50" in a
			// culture that uses '.' as the decimal separator.
			if (m_FormatString == null) return Convert.ToString(data);
			return String.Format(m_FormatString, data);
		}

	}
}
