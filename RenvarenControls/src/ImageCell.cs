/*
 * Draws a cell whose value is converted to an index into an ImageList. The image is either
 * stretched over the cell, or placed by Alignment and cropped to fit. Transparency comes from a
 * colour key held in a per-instance ImageAttributes: either TransparentColor or, with
 * AutoTransparent, the image's top-left pixel. When saving, the ImageList is written once per
 * dataset, as JPEG-encoded rows. The cell then stores a property that refers to the list by its
 * site name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Renvaren.Controls
{
    public class ImageCell : Cell
    {
        #region Fields (5) 

        private ImageList m_ImageList;
        private ImageAttributes m_ia;
        private Color m_transparentColor;
        private bool m_bAutoTransparent;
        private bool m_bAutoResize;
        private Alignment m_Alignment;
        #endregion Fields 

        #region Constructors (2) 

        public ImageCell()
        { 
            // Each cell owns its ImageAttributes, because drawing and TransparentColor change its
            // colour key in place.
            m_ia = new ImageAttributes();
            this.m_ImageList = null;

            m_transparentColor = AdvancedList.TransparentColor;
            m_bAutoTransparent = false;
            m_bAutoResize = false;
            this.m_Alignment = Alignment.TopLeft;
        }
        public ImageCell(ImageCell cell)
            : base(cell)
        {
            // A fresh ImageAttributes is created rather than shared with the source cell.
            // m_transparentColor starts as the default Color, so assigning TransparentColor
            // through the property rebuilds the colour key on the new attributes.
            m_ia = new ImageAttributes();
            this.m_ImageList = cell.m_ImageList;
            m_bAutoTransparent = cell.m_bAutoTransparent;
            m_bAutoResize = cell.m_bAutoResize;
            this.m_Alignment = cell.m_Alignment;
            this.TransparentColor = cell.TransparentColor;
        }
        public override Cell Clone()
        {
            return new ImageCell(this);
        }

        #endregion Constructors 

        #region Methods (4) 

        protected virtual Image GetImage(object data)
        {
            if( this.m_ImageList == null )
                return null;
            int index = -1;
            try
            {
                // A value that cannot be converted leaves the index at -1, so no image is drawn. A
                // null value converts to 0, which selects the first image.
                index = Convert.ToInt32(data);
            }
            catch(Exception )
            {

            }
            // Indexes outside the list draw nothing. The list gives a new copy of the image on
            // each read, so the shared cache keeps one copy per index.
            if (index < 0 || index >= this.m_ImageList.Images.Count)
                return null;
            return ImageCache.GlobalCache[this.m_ImageList, index];
        }   
        protected override void DrawContent(Graphics gr, Rectangle drawbounds,object data)
        {
            Image img = this.GetImage(data);
            if( img != null )
            {
                // The top-left pixel of each drawn image becomes the colour key. This replaces any
                // key set from TransparentColor on the shared m_ia, and the change remains after
                // the draw.
                if( this.m_bAutoTransparent )
                {
                    Bitmap b = new Bitmap(img);
                    Color transparentColor = b.GetPixel(0,0);
                    m_ia.SetColorKey(transparentColor,transparentColor);
                    b.Dispose();
                }

                int x = 0;
                int y = 0;
                int ow = drawbounds.Width;
                int imgW = img.Width;
                int oh = drawbounds.Height;
                int imgH = img.Height;
                Rectangle imgrect = new Rectangle(0, 0, imgW, imgH);
                
                // With AutoResize the whole image is stretched over drawbounds; otherwise it is
                // drawn at natural size according to Alignment.
                if(!m_bAutoResize)
                {
                    // TopLeft and any unlisted value keep x and y at 0. Halves use integer
                    // division. For example, a 16x16 image in a 40x20 cell with MiddleCenter gives
                    // x=12 and y=2.
                    switch (this.m_Alignment)
                    {
                        case Alignment.MiddleLeft: y = oh / 2 - imgH / 2; break;
                        case Alignment.BottomLeft: y = oh - imgH; break;

                        case Alignment.TopCenter: x = ow / 2 - imgW / 2; break;
                        case Alignment.MiddleCenter: x = ow / 2 - imgW / 2; y = oh / 2 - imgH / 2; break;
                        case Alignment.BottomCenter: x = ow / 2 - imgW / 2; y = oh - imgH; break;

                        case Alignment.TopRight: x = ow - imgW; break;
                        case Alignment.MiddleRight: x = ow - imgW; y = oh / 2 - imgH / 2; break;
                        case Alignment.BottomRight: x = ow - imgW; y = oh - imgH; break;
                    }

                    // tsrc is the visible cell area expressed in image coordinates. For example, a
                    // 60-wide image aligned TopRight in a 40-wide cell gives x=-20, so tsrc starts
                    // at 20. The intersection then keeps source columns 20 to 59, which shows the
                    // right-hand part of the image.
                    Rectangle tsrc = new Rectangle(0, 0, ow, oh);
                    tsrc.Offset(-x, -y);

                    imgrect = Rectangle.Intersect(imgrect, tsrc);
                    drawbounds.Width = imgrect.Width;
                    drawbounds.Height = imgrect.Height;
                    // Only positive offsets move the destination; negative ones were already
                    // handled by cropping the source.
                    drawbounds.Offset(x > 0 ? x : 0, y > 0 ? y : 0);
                }
                // The source rectangle is given in pixels, and m_ia applies the current colour key
                // while drawing.
                gr.DrawImage(img, drawbounds, imgrect.X, imgrect.Y, imgrect.Width, imgrect.Height, GraphicsUnit.Pixel, this.m_ia);
            }
        }    
        #endregion Methods 

        #region Properties (6) 

        public ImageList ImageList
        {
            get
            {
                return this.m_ImageList;
            }
            set
            {
                // Always raises Changed, even when the same list is assigned again.
                this.m_ImageList = value;
                this.OnChanged();
            }
        }
        [DefaultValue(typeof(Color), "Transparent")]
        public Color TransparentColor
        {
            get { return this.m_transparentColor; }
            set
            {
                if (this.m_transparentColor != value)
                {
                    this.m_transparentColor = value;
                    // Clears the old key first. The transparent marker colour means "no key", so
                    // it leaves none set.
                    this.m_ia.ClearColorKey();
                    if( this.m_transparentColor != AdvancedList.TransparentColor )
                        this.m_ia.SetColorKey(this.m_transparentColor, this.m_transparentColor);
                    this.OnChanged();
                }
            }
        }
        [DefaultValue(false)]
        public bool AutoTransparent
        {
            get { return this.m_bAutoTransparent; }
            set
            {
                if (this.m_bAutoTransparent != value)
                {
                    this.m_bAutoTransparent = value;
                    this.OnChanged();
                }
            }
        }
        [DefaultValue(false), RefreshProperties(RefreshProperties.All)]
        public bool AutoResize
        {
            get { return this.m_bAutoResize; }
            set
            {
                if (this.m_bAutoResize != value)
                {
                    this.m_bAutoResize = value;
                    this.OnChanged();
                }
            }
        }
        [DefaultValue(Renvaren.Controls.Alignment.TopLeft), RefreshProperties(RefreshProperties.All)]
        public Alignment Alignment
        {
            get
            {
                return this.m_Alignment;
            }
            set
            {
                if (this.m_Alignment != value)
                {
                    this.m_Alignment = value;
                    OnChanged();
                }
            }
        }
        [DefaultValue(-1), RefreshProperties(RefreshProperties.All)]
        public int ImageIndex
        {
            // Reports an index only for a Constant source whose data converts to an integer;
            // otherwise it returns -1.
            get
            {
                int res = -1;
                if (this.CellSource.SourceType == CellSourceType.Constant)
                {
                    try
                    {
                        res = Convert.ToInt32(this.CellSource.ConstantData);
                    }
                    catch (Exception)
                    { }
                }
                return res;
            }
            set
            {
                // Negative values are ignored. Valid indexes are stored as strings in the constant
                // data.
                if (value >= 0)
                    this.CellSource.ConstantData = Convert.ToString(value);
            }
        }

        #endregion Properties 

        #region Private Methods (2) 

        internal override void SaveProperties(DSAdvancedList dsal, DSAdvancedList.CellRow cr)
        {
            base.SaveProperties(dsal, cr);
            ImageList il = this.ImageList;
            if (il != null)
            {
                try
                {
                    // The list is identified by its designer site name, so it is written only once
                    // per dataset even when several cells share it. Any exception in this block is
                    // caught, including one from a list that has no Site, and then the ImageList
                    // property row is not written.
                    string imgListName = il.Site.Name;
                    if (dsal.ImageList.FindByName(imgListName) == null)
                    {
                        DSAdvancedList.ImageListRow ilr = dsal.ImageList.AddImageListRow(imgListName, il.ImageSize.Width, il.ImageSize.Height);                        
                        foreach (Image img in il.Images)
                        {
                            MemoryStream ms = new MemoryStream();

                            // Looks through the installed encoders for the one whose MIME type is
                            // image/jpeg.
                            System.Drawing.Imaging.ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                            ImageCodecInfo iinfo = null;
                            for (int i = 0; i < info.Length; i++)
                            {
                                if (info[i].MimeType == "image/jpeg")
                                {
                                    iinfo = info[i];
                                }
                            }
                            // The parameterless EncoderParameters has a single slot, which here
                            // requests JPEG quality 100.
                            System.Drawing.Imaging.EncoderParameters ep = new EncoderParameters();
                            ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                            img.Save(ms, iinfo, ep);

                            dsal.Image.AddImageRow(null, ms.ToArray(), ilr);
                            ms.Close();
                        }
                    }
                    // The cell stores only the list's name; the image rows are linked to the list
                    // through ilr.
                    dsal.Property.AddPropertyRow("ImageList", imgListName, cr);

                }
                catch
                {
                }
            }
        }

        protected override IDictionary GetProperties()
        {
            // Adds the image-specific non-default settings to the base dictionary.
            // TransparentColor is stored by its colour Name, like the base colours.
            IDictionary res = base.GetProperties();
            if (!this.HasDefaultValue("Alignment"))
                res["Alignment"] = this.Alignment;
            if (!this.HasDefaultValue("AutoResize"))
                res["AutoResize"] = this.AutoResize;
            if (!this.HasDefaultValue("AutoTransparent"))
                res["AutoTransparent"] = this.AutoTransparent;
            if (!this.HasDefaultValue("TransparentColor"))
                res["TransparentColor"] = this.TransparentColor.Name;

            return res;
        }
        #endregion Private Methods 
    }
}
