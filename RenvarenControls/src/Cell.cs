/*
 * Describes one cell of a row template: where it sits in the row, its colours and border, and
 * where its value comes from. Setting Bounds fills any -1 field from the previous cell in the
 * owner's CellTemplates, so cells lay out left to right and wrap after a full-width cell. Draw
 * resolves the template rectangle against the current row height and grid width, then paints
 * background, content and border. Subclasses draw the content. Property changes go through
 * m_ChangedHandler to the owner's OnChange. SaveProperties writes only properties that differ from
 * their DefaultValue into a DSAdvancedList.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Resources;

using Renvaren.Controls.Design;

using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Renvaren.Controls
{
    [TypeConverter(typeof(CellTemplateConverter))]
    public partial class Cell
    {
        #region Fields (10) 
    
        /// <summary>
        /// Holds the owner's OnChange once an owner is assigned; the Changed event adds and removes
        /// handlers on this same delegate.
        /// </summary>
        private EventHandler m_ChangedHandler = null;
        private CellSource m_cellSource = null;
        private Rectangle m_Bounds;
        private bool m_IsAutoHeight;
        private RowTemplate m_Owner = null;
        private Color m_BackColor;
        private Color m_ForeColor;
        private BorderType m_Border;
        private string m_sName = "";
        /// <summary>
        /// Holds the row value only while Draw is running, so overridden drawing and colour methods
        /// can read it without taking a parameter.
        /// </summary>
        protected object CurrentData = null;
        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Copies layout, colours and border, and takes its own copy of the cell source. The owner
        /// is not copied, so a clone raises no Changed notifications until it is given an owner.
        /// </summary>
        public Cell(Cell cell)
        {
            m_BackColor = cell.m_BackColor;
            m_ForeColor = cell.m_ForeColor;
            m_Bounds = cell.m_Bounds;
            m_cellSource = cell.m_cellSource.Copy();
            m_Border = cell.m_Border;
            this.Name = cell.Name;
            m_IsAutoHeight = cell.m_IsAutoHeight;
        }
        public virtual Cell Clone()
        {
            return new Cell(this);
        }
        public override string ToString()
        {
            return this.GetType().Name;
        }

        #endregion Constructors 

        #region Methods (21) 

        /// <summary>
        /// The base cell reports its fixed template height; subclasses can override this to measure
        /// the value of row r.
        /// </summary>
        public virtual int GetAutoHeight(Row r, int index)
        {
            return this.m_Bounds.Height;
        }
        /// <remarks>For internal use only, other use may result in undefined behavior.</remarks>
        protected internal virtual void Draw(Graphics gr, int xOffset, int yOffset, int rowHeight, int gridWidth, object data)
        {
            // Background, content and border are drawn in that order, so the border stays on top
            // of the content. CurrentData is cleared afterwards so it never outlives one draw
            // call.
            this.CurrentData = data;
            Rectangle drawbounds = this.CalculateBounds(xOffset, yOffset, rowHeight, gridWidth);
            this.DrawBackground(gr, drawbounds);
            this.DrawContent(gr, drawbounds, data);
            this.DrawBorder(gr, drawbounds);
            this.CurrentData = null;
        }
        /// <summary>
        /// The transparent marker colour on the cell means "inherit", so background and foreground
        /// fall back to the owning row template's colours. Border categories map to fixed system
        /// colours.
        /// </summary>
        protected virtual Color GetColor(ColorCategory c)
        {
            switch (c)
            {
                case ColorCategory.Background:
                    Color res = this.BackColor;
                    if (res == AdvancedList.TransparentColor)
                        res = this.m_Owner.BackColor;
                    return res;
                case ColorCategory.Foreground:
                    res = this.ForeColor;
                    if (res == AdvancedList.TransparentColor)
                        res = this.m_Owner.ForeColor;
                    return res;
                case ColorCategory.BorderFlat:
                    return SystemColors.ControlDark;
                case ColorCategory.BorderHighlight:
                    return SystemColors.ControlLightLight;
                case ColorCategory.BorderShadow:
                    return SystemColors.ControlDarkDark;
            }
            return AdvancedList.TransparentColor;
        }

        /// <remarks>For internal use only, other use may result in undefined behavior.</remarks>
        protected internal virtual Rectangle CalculateBounds(int xOffset, int yOffset, int rowHeight, int gridWidth)
        {
            // Height is clipped before the offset is applied, so it uses the cell's own Y. For
            // example, with Bounds (10,5,-1,20), rowHeight 18, offset (0,100) and gridWidth 200,
            // the height becomes 18-5=13 and the rectangle moves to (10,105). Width -1 then
            // becomes 200-10=190. AutoHeight always stretches the cell to the row's bottom edge.
            Rectangle drawbounds = this.Bounds;
            if (drawbounds.Bottom > rowHeight || this.AutoHeight)
                drawbounds.Height = rowHeight - drawbounds.Y;
            drawbounds.Offset(xOffset, yOffset);

            int w = drawbounds.Width;

            // A width of -1 means the cell fills the rest of the grid. It is tested first because
            // a -1 width would otherwise give a Right smaller than X.
            if (w == -1)
            {
                drawbounds.Width = gridWidth - drawbounds.X;
            }
            else if (drawbounds.Right > gridWidth)
            {
                drawbounds.Width = gridWidth - drawbounds.X;
            }
            return drawbounds;
        }
        protected virtual void DrawBackground(Graphics gr, Rectangle drawbounds)
        {
            Color c = this.BackColor;
            if (c != AdvancedList.TransparentColor)
                gr.FillRectangle(AdvancedList.GetBrush(c), drawbounds );
        }
        protected virtual void DrawContent(Graphics gr, Rectangle drawbounds, object data)
        { }
        protected virtual void DrawBorder(Graphics gr, Rectangle drawbounds)
        {
            // Flat draws all four edges with one pen. Inset draws top and left with the shadow
            // colour, then bottom and right with the highlight colour. Raised uses the opposite
            // pair.
            Pen pen;
            BorderType t = this.Border;
            switch (t)
            {
                case BorderType.Flat:
                    pen = AdvancedList.GetPen(this.GetColor(ColorCategory.BorderFlat));
                    break;
                case BorderType.Inset:
                    pen = AdvancedList.GetPen(this.GetColor(ColorCategory.BorderShadow));
                    break;
                case BorderType.Raised:
                    pen = AdvancedList.GetPen(this.GetColor(ColorCategory.BorderHighlight));
                    break;
                default:
                    return;
            }

            // An empty rectangle draws nothing. When the rectangle is only one pixel wide or high,
            // only the top and left lines are drawn, because the far edges would land on the same
            // pixels.
            if (drawbounds.Height <= 0 || drawbounds.Width <= 0)
                return;

            // Rectangle.Right and Bottom are exclusive, so the lines stop at Right-1 and Bottom-1
            // to stay inside the cell.
            gr.DrawLine(pen, drawbounds.Left, drawbounds.Top, drawbounds.Right - 1, drawbounds.Top);
            gr.DrawLine(pen, drawbounds.Left, drawbounds.Top, drawbounds.Left, drawbounds.Bottom - 1);
            if (drawbounds.Height <= 1 || drawbounds.Width <= 1)
                return;

            if (t == BorderType.Inset)
                pen = AdvancedList.GetPen(this.GetColor(ColorCategory.BorderHighlight));
            else if (t == BorderType.Raised)
                pen = AdvancedList.GetPen(this.GetColor(ColorCategory.BorderShadow));

            gr.DrawLine(pen, drawbounds.Left, drawbounds.Bottom - 1, drawbounds.Right - 1, drawbounds.Bottom - 1);
            gr.DrawLine(pen, drawbounds.Right - 1, drawbounds.Bottom - 1, drawbounds.Right - 1, drawbounds.Top);
        }

        #endregion Methods 

        #region Properties (13) 

        [DefaultValue(typeof(Rectangle), "-1,-1,-1,-1")]
        [RefreshProperties(RefreshProperties.All)]
        public Rectangle Bounds
        {
            get
            {
                return this.m_Bounds;
            }
            set
            {
                // A -1 coordinate means "place automatically". It is resolved only when an owner
                // exists, and the resolved value is stored, so the -1 marker is lost. For example,
                // if the previous cell is (0,0,50,20) and the value is (-1,-1,30,-1), the result
                // is X=50 and Y=0, and the height is filled from the owner.
                this.m_Bounds = value;
                if (this.m_Owner != null)
                {
                    if (this.m_Bounds.X == -1 || this.m_Bounds.Y == -1)
                    {
                        int index = this.m_Owner.CellTemplates.IndexOf(this);
                        if (index == 0)
                        {
                            if (this.m_Bounds.X == -1)
                                this.m_Bounds.X = 0;
                            if (this.m_Bounds.Y == -1)
                                this.m_Bounds.Y = 0;
                        }
                        else
                        {
                            Cell prev = this.m_Owner.CellTemplates[index - 1];
                            // A previous cell with width -1 takes the full width, so this cell
                            // wraps to a new line. X becomes 0, Y becomes the previous cell's
                            // Bottom, and the height is copied from the previous cell.
                            if (prev.Bounds.Width == -1)
                            {
                                if (this.m_Bounds.X == -1)
                                    this.m_Bounds.X = 0;
                                if (this.m_Bounds.Y == -1)
                                    this.m_Bounds.Y = prev.Bounds.Bottom;
                                if (this.m_Bounds.Height == -1)
                                    this.m_Bounds.Height = prev.Bounds.Height;
                            }
                            else
                            {
                                if (this.m_Bounds.X == -1)
                                    this.m_Bounds.X = prev.Bounds.Right;
                                if (this.m_Bounds.Y == -1)
                                    this.m_Bounds.Y = prev.Bounds.Top;
                            }
                        }
                    }
                    // Any height still -1 extends to the bottom of the owner row template.
                    if (this.m_Bounds.Height == -1)
                        this.m_Bounds.Height = this.m_Owner.Height - this.m_Bounds.Y;
                }
                OnChanged();
            }
        }
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(typeof(Color), "Transparent")]
        public virtual Color BackColor
        {
            get { return m_BackColor; }
            set
            {
                if (this.m_BackColor != value)
                {
                    this.m_BackColor = value;
                    OnChanged();
                }
            }
        }
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(typeof(Color), "Transparent")]
        public virtual Color ForeColor
        {
            get { return m_ForeColor; }
            set
            {
                if (this.m_ForeColor != value)
                {
                    this.m_ForeColor = value;                    
                    OnChanged();
                }
            }
        }
        public bool AutoHeight
        {
            get { return this.m_IsAutoHeight; }
            set 
            {
                if (this.m_IsAutoHeight == value)
                    return;
                this.m_IsAutoHeight = value;
                // Changing AutoHeight asks the owner to recompute auto heights instead of raising
                // Changed.
                if (this.m_Owner != null)
                    this.m_Owner.RefreshAutoHeight();
            }
        }
        protected internal RowTemplate Owner
        {
            get { return this.m_Owner; }
            set 
            {
                if (this.m_Owner != value)
                {
                    this.m_Owner = value;
                    // Replaces the whole delegate, so handlers added through Changed before the
                    // owner changed are dropped. Assigning a null owner leaves no handler.
                    this.m_ChangedHandler = this.m_Owner == null ? null : new EventHandler(this.m_Owner.OnChange);
                }
            }
        }
        [DefaultValue("-1"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CellSource CellSource
        {
            get { return this.m_cellSource; }
            set
            {
                if (this.m_cellSource != value)
                {
                    // Copies only the field that matches value's SourceType into the existing
                    // m_cellSource. The instance itself is kept rather than replaced by value.
                    switch (value.SourceType)
                    {
                        case CellSourceType.Constant: this.m_cellSource.ConstantData = value.ConstantData; break;
                        case CellSourceType.ColumnName: this.m_cellSource.ColumnName = value.ColumnName; break;
                        case CellSourceType.ColumnIndex: this.m_cellSource.ColumnIndex = value.ColumnIndex; break;
                    }
                    this.OnChanged();
                }
            }
        }
        public object this[Row r, int index]
        {
            get
            {
                // The Constant source ignores the row. The ColumnIndex and ColumnName sources read
                // from row r.
                switch (this.m_cellSource.SourceType)
                {
                    case CellSourceType.Constant: return this.m_cellSource.ConstantData;
                    case CellSourceType.ColumnIndex:
                        {
                            int i = this.m_cellSource.ColumnIndex;
                            // A negative ColumnIndex falls back to the caller's index. For
                            // example, ColumnIndex -1 with index 3 reads r[3].
                            if (i < 0)
                                i = index;
                            return r[i];
                        }
                    case CellSourceType.ColumnName: return r[this.m_cellSource.ColumnName];
                    default: return null;
                }
            }
            set
            {
                // Writes go only to column-backed sources; setting a value on a Constant source or
                // an unknown type does nothing.
                switch (this.m_cellSource.SourceType)
                {
                    case CellSourceType.ColumnIndex:
                        {
                            int i = this.m_cellSource.ColumnIndex;
                            if (i < 0)
                                i = index;
                            r[i] = value;
                        } break;
                    case CellSourceType.ColumnName: r[this.m_cellSource.ColumnName] = value; break;
                }
            }
        }
        [DefaultValue(BorderType.None)]
        public virtual BorderType Border
        {
            get { return this.m_Border; }
            set
            {
                if (this.m_Border != value)
                {
                    this.m_Border = value;
                    this.OnChanged();
                }
            }
        }
        [DefaultValue("")]
        [Browsable(true)]
        public virtual string Name
        {
            get
            {
                return this.m_sName;
            }
            set
            {
                this.m_sName = value;
            }
        }

        #endregion Properties 

        #region Delegates and Events (1) 
    
        // Events (1) 
    
        internal event EventHandler Changed
        {
            // The Synchronized attribute makes add and remove lock on this instance, so concurrent
            // subscriptions cannot lose a combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_ChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_ChangedHandler -= value; }
        }

        protected void OnChanged()
        {
            // The cell itself is passed as the sender, so the owner's OnChange can tell which cell
            // changed.
            if (this.m_ChangedHandler != null)
                this.m_ChangedHandler(this, EventArgs.Empty);
        }

        #endregion Delegates and Events 

        #region Private Methods (2) 

        /// <summary>
        /// CurrentRow, Parent and Graphics return null when the cell has no owner. Graphics also
        /// returns null when the owner has no parent list, and otherwise returns that list's back
        /// buffer.
        /// </summary>
        protected Row CurrentRow
        {
            get
            {
                if (this.m_Owner != null)
                    return this.m_Owner.CurrentRow;
                return null;
            }
        }
        protected internal AdvancedList Parent
        {
            get
            {
                if (this.m_Owner == null)
                    return null;
                return this.m_Owner.Parent;
            }
        }
        protected internal Graphics Graphics
        {
            get
            {
                if (this.m_Owner == null || this.m_Owner.Parent == null)
                    return null;
                return this.m_Owner.Parent.BackBuffer;
            }
        }
        protected bool HasDefaultValue(string propertyName)
        {
            // A property name that is not found counts as default, so it is never saved. A
            // property with no DefaultValueAttribute never counts as default, so it is always
            // saved.
            PropertyDescriptor pd = TypeDescriptor.GetProperties(this)[propertyName];
            if (pd == null)
                return true;

            DefaultValueAttribute da = (DefaultValueAttribute)pd.Attributes[typeof(DefaultValueAttribute)];
            if (da == null)
                return false;
            // Equals is used because the attribute holds a converted boxed value, for example
            // Color.Transparent from the string "Transparent". A reference comparison would then
            // never match.
            if (da.Value != null)
                return da.Value.Equals(pd.GetValue(this));
            return pd.GetValue(this) == da.Value;
        }
        internal virtual void SaveProperties(DSAdvancedList dsal, DSAdvancedList.CellRow cr)
        {
            IDictionary props = this.GetProperties();
            foreach (DictionaryEntry de in props)
            {
                string propName = de.Key as string;
                // Values that are not strings are saved through ToString. For example, the Border
                // enum is saved by its member name, and a null value is kept as null.
                string propValue = de.Value as string == null ? (de.Value == null ? null : de.Value.ToString()) : (string)de.Value;
                if (propName != null)
                    dsal.Property.AddPropertyRow(propName, propValue, cr);
            }
        }
        protected virtual IDictionary GetProperties()
        {
            ListDictionary res = new ListDictionary();
            // Colours are stored by Name. AutoHeight carries no DefaultValue attribute here, so
            // HasDefaultValue returns false and AutoHeight is always written.
            if (!this.HasDefaultValue("ForeColor"))
                res["ForeColor"] = this.ForeColor.Name;
            if (!this.HasDefaultValue("BackColor"))
                res["BackColor"] = this.BackColor.Name;
            if (!this.HasDefaultValue("Border"))
                res["Border"] = this.Border;
            if (!this.HasDefaultValue("CellSource"))
                res["CellSource"] = this.CellSource;
            if (!this.HasDefaultValue("AutoHeight"))
                res["AutoHeight"] = this.AutoHeight;
            return res;
        }
        #endregion Private Methods 

        
    }
}
