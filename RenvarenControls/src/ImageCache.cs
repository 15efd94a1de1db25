/*
 * Caches images taken from ImageLists, keyed by list and then by index, so repeated lookups return
 * one stored Image object. The indexer fills the cache on first access; the Clear overloads
 * dispose the stored images and drop their entries.
 */
namespace Renvaren.Controls
{
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

	internal class ImageCache
	{
		private Hashtable m_htIls = null;
		private static ImageCache s_globalCache = new ImageCache();
		public ImageCache()
		{
			m_htIls = new Hashtable();
		}
		public void Clear()
		{
			foreach (Hashtable htils in m_htIls.Values)
			{
				// Any image a caller got from the indexer is disposed here too.
				foreach (Image img in htils.Values) img.Dispose();
				htils.Clear();
			}
			m_htIls.Clear();
		}
		public void Clear(ImageList il)
		{
			if (m_htIls.Contains(il))
			{
				Hashtable htIl = (Hashtable)m_htIls[il];
				foreach (Image img in htIl.Values) img.Dispose();
				htIl.Clear();
				m_htIls.Remove(il);
			}
		}
		public Image this[ImageList il, int index]
		{
			get
			{
				Hashtable htIl = null;
				Image img = null;
				htIl = m_htIls[il] as Hashtable;
				if (htIl != null)
				{
					img = htIl[index] as Image;
				}
				if (img == null)
				{
					// On a miss the image is read from the list once and kept for later lookups.
					img = il.Images[index];
					if (htIl == null)
					{
						htIl = new Hashtable(il.Images.Count);
						m_htIls.Add(il, htIl);
					}
					htIl.Add(index, img);
				}
				return img;
			}
		}
		public static ImageCache GlobalCache
		{
			get
			{
				return s_globalCache;
			}
		}
	}
}
