/*
 * Draws grid cell content: an image placed by a nine-way alignment or stretched, and text aligned
 * inside a rectangle with its own line splitting and word wrapping. DrawImage turns the alignment
 * into an offset and crops the source image to the part that lands inside the bounds. It draws
 * through one shared ImageAttributes whose color key makes a chosen color transparent.
 * DrawAlignedText measures with the Graphics, then takes one of three paths: a single line that
 * fits, several lines that fit, or text too wide that it breaks into display lines. It returns
 * whether all the text was shown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;

namespace Renvaren.Drawing
{
	class Utility
	{
		/// <summary>
		/// Shared by every DrawImage call; each call sets its color key again before drawing.
		/// </summary>
		static internal ImageAttributes sImageAttributes = new ImageAttributes();
	
		/// <summary>
		/// Draw an image into the bounds, aligned or resized to fit
		/// </summary>
		/// <param name="gr">Graphics where the image is drawn</param>
		/// <param name="img">Image to be drawn</param>
		/// <param name="bounds">Bounds where the image is drawn</param>
        /// <param name="transparent">Color that is considered like a transparent</param>
		/// <param name="alignment">Alignment of the image inside the bounds</param>
		/// <param name="bResize">Whether the image is stretched to the bounds</param>
		internal static void DrawImage(Graphics gr, System.Drawing.Image img, Rectangle bounds, Color transparent, Renvaren.Controls.SmartGrid.Alignment alignment, bool bResize)
		{
			// Using the same color as low and high key makes exactly that one color transparent.
			sImageAttributes.SetColorKey(transparent, transparent);

            // x and y are the image's offset from the bounds' top-left. TopLeft and any unlisted
            // alignment keep 0,0, and a negative value means the image is larger than the bounds
            // on that axis.
            int x = 0;
			int y = 0;
			int boundsW = bounds.Width;
			int imageW = img.Width;
			int boundsH = bounds.Height;
			int imageH = img.Height;

			Rectangle srcRect = new Rectangle(0,0,imageW,imageH);
			if (!bResize)
			{
				switch(alignment)
				{
					case Renvaren.Controls.SmartGrid.Alignment.MiddleLeft:
						y = (boundsH / 2) - (imageH / 2);
						break;
					case Renvaren.Controls.SmartGrid.Alignment.BottomLeft:
						y = boundsH - imageH;
						break;
					case Renvaren.Controls.SmartGrid.Alignment.TopCenter:
						x = (boundsW / 2) - (imageW / 2);
						break;
					case Renvaren.Controls.SmartGrid.Alignment.MiddleCenter:
						x = (boundsW /2) - (imageW /2);
						y = (boundsH / 2) - (imageH / 2);
						break;
					case Renvaren.Controls.SmartGrid.Alignment.BottomCenter:
						x = (boundsW / 2) - (imageW / 2);
						y = boundsH - imageH;
						break;
					case Renvaren.Controls.SmartGrid.Alignment.TopRight:
						x = boundsW - imageW;
						break;
					case Renvaren.Controls.SmartGrid.Alignment.MiddleRight:
						x = boundsW - imageW;
						y = (boundsH / 2) - (imageH / 2);
						break;
					case Renvaren.Controls.SmartGrid.Alignment.BottomRight:
						x = boundsW - imageW;
						y = boundsH - imageH;
						break;
				}

				// The bounds are shifted by the negated offset into image coordinates and
				// intersected with the image, which leaves the visible part of the source.
				// Example: a 40x40 image centered in 20x20 bounds gives x = y = 10 - 20 = -10, the
				// bounds rectangle becomes (10,10,20,20), and the source is the middle 20x20 of
				// the image.
				Rectangle boundsRect = new Rectangle(0,0,boundsW,boundsH);
				boundsRect.Offset(-x,-y);
				srcRect = Rectangle.Intersect(srcRect, boundsRect);

				// A smaller image shrinks the destination to the cropped source size so it draws
				// unscaled. Example: a 16x16 image centered in 100x20 bounds gets a 16x16
				// destination at offset 42,2.
				if (imageW < boundsW)
					bounds.Width = srcRect.Width;
				if (imageH < boundsH)
					bounds.Height = srcRect.Height;

				// Only positive offsets move the destination, because negative ones were already
				// absorbed by cropping the source.
				bounds.Offset(x>0?x:0,y>0?y:0);
			}

			// With bResize, srcRect stays the whole image and is stretched into the full bounds.
			gr.DrawImage(img, bounds, srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,GraphicsUnit.Pixel,sImageAttributes);
		}

		/// <summary>
		/// Returns true when all of the text fits and false when lines or characters were cut. Null
		/// text or an empty rectangle draws nothing and returns true.
		/// </summary>
		internal static bool DrawAlignedText(Graphics gr, string text, Font font, Brush foreBrush, Rectangle layoutRectangle, Renvaren.Controls.SmartGrid.Alignment textAlignment)
		{
			int width, height;
			if (text == null || (width = layoutRectangle.Width) < 1 || (height = layoutRectangle.Height) < 1)
				return true;

			bool bWordWrap = true;
			bool bShowWhole = true;

			HorizontalAlignment horizontalAlignment;
			Renvaren.Controls.SmartGrid.VerticalAlignment verticalAlignment;

			// Splits the nine-way alignment into horizontal and vertical parts; any value not
			// listed falls back to top-left.
			switch (textAlignment)
			{
				case Renvaren.Controls.SmartGrid.Alignment.TopCenter:
					horizontalAlignment = HorizontalAlignment.Center;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Top;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.MiddleCenter:
					horizontalAlignment = HorizontalAlignment.Center;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Middle;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.BottomCenter:
					horizontalAlignment = HorizontalAlignment.Center;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Bottom;
					break;

				case Renvaren.Controls.SmartGrid.Alignment.TopLeft:
				default:
					horizontalAlignment = HorizontalAlignment.Left;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Top;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.MiddleLeft:
					horizontalAlignment = HorizontalAlignment.Left;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Middle;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.BottomLeft:
					horizontalAlignment = HorizontalAlignment.Left;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Bottom;
					break;

				case Renvaren.Controls.SmartGrid.Alignment.TopRight:
					horizontalAlignment = HorizontalAlignment.Right;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Top;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.MiddleRight:
					horizontalAlignment = HorizontalAlignment.Right;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Middle;
					break;
				case Renvaren.Controls.SmartGrid.Alignment.BottomRight:
					horizontalAlignment = HorizontalAlignment.Right;
					verticalAlignment = Renvaren.Controls.SmartGrid.VerticalAlignment.Bottom;
					break;
			}

			// The size of the whole text chooses the path: it fits in width with no newline, it
			// fits in width with newlines, or it is too wide and must be broken up.
			SizeF stringSizeF = gr.MeasureString(text, font);

			{
				float stringWidth = stringSizeF.Width;
				if (stringWidth <= width)
				{
					if (text.IndexOf('\n') == -1)
					{
						float stringHeight = stringSizeF.Height;
						// A line taller than the rectangle is cut off.
						if (stringHeight > height)
							bShowWhole = false;

						float xPos = layoutRectangle.X;
						float yPos = layoutRectangle.Y;

						// Bottom places the line at the height minus the line's height, and Middle
						// at half that gap; the offset goes negative when the line is taller than
						// the rectangle.
						if (verticalAlignment != Renvaren.Controls.SmartGrid.VerticalAlignment.Top)
						{
							float b = height - stringHeight;
							if (verticalAlignment == Renvaren.Controls.SmartGrid.VerticalAlignment.Middle)
							{
								b /= 2.0F;
							}
							yPos += b;
						}

						if (horizontalAlignment != HorizontalAlignment.Left)
						{
							float xpAdd = width - stringWidth;
							if (horizontalAlignment == HorizontalAlignment.Center)
							{
								xpAdd /= 2.0F;
							}
							xPos += xpAdd;
						}

						gr.DrawString(text, font, foreBrush, xPos, yPos);

					}
					else
					{
						// Carriage returns are dropped so CRLF and LF split the same way. A
						// trailing newline leaves an empty last element, which is not counted as a
						// line.
						string[] lines = text.Replace("\r", "").Split('\n');

						int count = lines.Length;
		                
						if (count>1 && lines[count-1]=="")
							count--;

						float stringHeight = stringSizeF.Height;
						
						float sh = stringHeight / count;

						if (stringHeight > height)
						{
							count = (int)Math.Floor(height / sh);

							if (count < 1)
								count = 1;

							bShowWhole = false;
						}

						float yPos = layoutRectangle.Y;

						if (verticalAlignment != Renvaren.Controls.SmartGrid.VerticalAlignment.Top)
						{
							// The vertical offset counts only the lines actually drawn.
							float yOff = height - sh * count;
							if (verticalAlignment == Renvaren.Controls.SmartGrid.VerticalAlignment.Middle)
							{
								yOff /= 2.0F;
							}
							yPos += yOff;
						}

						
						float xPos = layoutRectangle.X;
						float xOff = 0;

						for (int i = 0; i < count; i++) 
						{
							String line = lines[i];
							// Each line is measured on its own, so right and center alignment use
							// that line's width rather than the widest line's.
							if (horizontalAlignment != HorizontalAlignment.Left)
							{
								stringSizeF = gr.MeasureString(line, font);
								xOff = width - stringSizeF.Width;
								if (horizontalAlignment == HorizontalAlignment.Center)
								{
									xOff /= 2.0F;
								}
							}
							else
							{
								stringSizeF = gr.MeasureString(line, font);
							}
                            gr.DrawString(line, font, foreBrush, xPos + xOff , yPos);
							yPos += sh;
						}
					}
				}
				else
				{
					// The text is wider than the rectangle: lines are split as above, then each
					// one is broken into display lines no wider than the rectangle.
					string[] lines = text.Replace("\r", "").Split('\n');

					int lineCount = lines.Length;		                

					if (lineCount>1 && lines[lineCount-1]=="")
						lineCount--;

					float stringHeight = stringSizeF.Height;

					float sh = stringHeight / lineCount;


					// count is how many display lines fit, and is at least one even when a single
					// line is taller than the rectangle. It sizes the display arrays and is then
					// decremented to become the last usable index.
					int count = (int)Math.Floor(height / sh);

					if (count < 1)
						count = 1;

					string[] displayLines = new string[count];
					float[] displayLinesWidth = new float[count];
					int displayLinesCount = 0;

					--count;

					for (int i = 0; i < lineCount; i++) 
					{
						String line = lines[i];
						stringSizeF = gr.MeasureString(line, font);
						float lineWidth = stringSizeF.Width;

						if (lineWidth <= width)
						{
							displayLines[displayLinesCount] = line;
							displayLinesWidth[displayLinesCount] = lineWidth;
							displayLinesCount++;
							// Once the last slot is filled while input lines remain, the rest
							// cannot be shown.
							if (displayLinesCount>count && i < lineCount-1)
							{
								bShowWhole = false;
								break;
							}
							continue;
						}
						else
						{
							bShowWhole = false;

							int lineLength = line.Length;

							// First guess at how many characters fit, scaled by the width ratio.
							// Example: a 40-character line measuring 200 pixels in a 50-pixel
							// rectangle starts at 10 characters.
							int strLen = (int)((float)lineLength * width / lineWidth);

							// The estimate says not even one character fits, so one character is
							// shown anyway. The rest of the line goes back into lines[i], and the
							// index steps back so the next pass places it on a new display line.
							if (strLen < 1)
							{
								displayLines[displayLinesCount] = line.Substring(0, 1);
								displayLinesWidth[displayLinesCount] = width;
								if (bWordWrap && lineLength>1)
								{
									bShowWhole = true;
									lines[i] = line.Substring(1, lineLength-1);
									i--;
								}
							}
							else
							{
								int curStr = 0;
    
								// Without word wrap, a right-aligned line keeps its end rather
								// than its start, so characters are taken and trimmed from the
								// left.
								bool bRightToLeft = !bWordWrap && horizontalAlignment == HorizontalAlignment.Right;

								if (bRightToLeft)
								{
									curStr = lineLength - strLen;
								}

								StringBuilder curLineSb = new StringBuilder(line.Substring(curStr, strLen));

								stringSizeF = gr.MeasureString(curLineSb.ToString(), font);
								float curLineWidth = stringSizeF.Width;

								// Measuring refines the estimate: drop one character at a time
								// while the fragment is too wide, or add one at a time until the
								// next would overflow.
								if (curLineWidth > width)
								{
									while (true)
									{
										strLen--;
										if (strLen <= 0)
										{
											break;
										}
										curLineSb.Remove(bRightToLeft? 0 : strLen, 1);
										stringSizeF = gr.MeasureString(curLineSb.ToString(), font);
										curLineWidth = stringSizeF.Width;
										if (curLineWidth <= width)
										{
											break;
										}
									}
								}
								else
								{
									while(true)
									{
										// curLineWidth keeps the width of the last fitting
										// fragment, measured before the next character is added.
										curLineWidth = stringSizeF.Width;
										strLen++;
										if (strLen >= lineLength)
										{
											break;
										}
										if (bRightToLeft)
										{
											curLineSb.Insert(0, line.Substring(lineLength - strLen, 1));
										}
										else
										{
											curLineSb.Append(line[strLen-1]);
										}
										stringSizeF = gr.MeasureString(curLineSb.ToString(), font);
										if (stringSizeF.Width > width)
										{
											break;
										}
									}
									// The loop added one character that overflowed, and it is
									// taken back off unless reaching the end of the line stopped
									// the loop first.
									if (strLen != lineLength)
									{
										curLineSb.Remove(bRightToLeft? 0 : strLen-1, 1);
									}
								}

								int curLength = curLineSb.Length;
								
                                // Wrapping happens only while a later display slot is free. On the
                                // last slot the fragment stays cut and bShowWhole stays false.
                                if (bWordWrap && displayLinesCount < count)
                                {

                                    // Wrapping moves the rest to the next display line rather than
                                    // dropping it, so nothing is lost at this point.
                                    bShowWhole = true;

                                    if (curLength < lineLength) 
                                    {
		                        
										// Whitespace right after the fragment is skipped.
										// Otherwise the fragment is cut back to its last space or
										// tab so a word is not split, unless there is no such
										// space or it sits at position 0.
										if (Char.IsWhiteSpace(line[curLength]))
										{
											curLength++;
										} 
										else 
										{
											int lastSpace = line.LastIndexOfAny(new char[] {' ','\t'}, curLength-1, curLength);
											if (lastSpace > 0)
											{
												curLineSb.Remove(lastSpace, curLength-lastSpace);
												curLength=lastSpace+1;
											}
										}		                        
									}
		                    
									if (curLength < lineLength) 
									{
										// The remainder replaces lines[i] and the index steps
										// back, so the next pass lays it out as the next display
										// line. The fragment is measured again because it may have
										// been shortened.
										lines[i] = line.Substring(curLength, lineLength-curLength);
										stringSizeF = gr.MeasureString(curLineSb.ToString(), font);
										curLineWidth = stringSizeF.Width;
		                        
										i--;
									}
                                }

								displayLines[displayLinesCount] = curLineSb.ToString();
								displayLinesWidth[displayLinesCount] = curLineWidth;
							}
						}
						displayLinesCount++;
						// Because a wrapped remainder stepped i back, an unfinished remainder of
						// the last input line also counts as text left over here.
						if (displayLinesCount > count && i < lineCount-1)
						{
							bShowWhole = false;
							break;
						}
					}

					float yPos = layoutRectangle.Y;

					if (verticalAlignment != Renvaren.Controls.SmartGrid.VerticalAlignment.Top)
					{
						// Vertical alignment uses the number of display lines produced, with the
						// same height per line.
						float yOff = height - sh * displayLinesCount;
						if (verticalAlignment == Renvaren.Controls.SmartGrid.VerticalAlignment.Middle)
						{
							yOff /= 2.0F;
						}
						yPos += yOff;
					}
					
					float xPos = layoutRectangle.X;
					float xOff = 0;

					for (int i = 0; i < displayLinesCount; ++i) 
					{
						String line = displayLines[i];
						if (horizontalAlignment != HorizontalAlignment.Left)
						{
							// The horizontal offset uses each display line's stored width, so
							// nothing needs measuring again here.
							xOff = width - displayLinesWidth[i];
							if (horizontalAlignment == HorizontalAlignment.Center)
							{
								xOff /= 2.0F;
							}
						}
						gr.DrawString(line, font, foreBrush, xPos + xOff, yPos);
						yPos += sh;
					}
				}
			}

			return bShowWhole;
		}
	}
}
