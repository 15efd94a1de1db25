using System;
using System.Collections;

namespace Renvaren.IO.Internals
{
	/// <summary>
	/// One entry of the archive as ZipArchive keeps it: the central directory's values, where its
	/// records stand, and for a new entry the temp file that holds its data until Update.
	/// </summary>
	internal class ZipFileEntry
	{
		public string		m_fileName;
		public ZipFileFlags	m_flags;
		public int			m_offsetToLocalHeader;
		public int			m_offsetToCentralDir;
		public DateTime		m_modDate = DateTime.Now;
		public uint			m_size;
		public uint			m_compSize;
		public uint			m_crc;
		public byte			m_level;
		public byte[]		m_extraBytes;
		public string		m_comment;
		public string		m_tempFile;
		public bool			m_new;
		public bool			bDirty;
		public ZipStream	m_stream;
		private bool		m_removed;

		/// <summary>
		/// Occurs when a written stream of the entry has been closed.
		/// </summary>
		public event EventHandler Update;

		public string GetName(bool caseSensitive)
		{
			return caseSensitive ? m_fileName : m_fileName.ToLower();
		}
		public bool IsDirectory()
		{
			return (m_flags & ZipFileFlags.ZipEntry_Directory) != 0;
		}
		public bool IsRemoved()
		{
			return m_removed;
		}
		public bool IsOpened()
		{
			return m_stream != null;
		}
		public void Remove()
		{
			m_removed = true;
			bDirty = true;
		}
		public void Rename(string name)
		{
			m_fileName = name;
			bDirty = true;
		}
		/// <summary>
		/// Tells the stream how the entry's data is stored before its first read or write.
		/// </summary>
		public void OnOpen(ZipStream zip)
		{
			zip.Open((m_flags & ZipFileFlags.ZipEntry_Deflated) != 0, (m_flags & ZipFileFlags.ZipEntry_Encrypted) != 0);
			m_stream = zip;
		}
		/// <summary>
		/// A written stream hands its sizes and CRC to the entry, and Update is raised.
		/// </summary>
		public void OnClose(object sender, EventArgs e)
		{
			ZipStream zip = (ZipStream)sender;
			m_stream = null;
			if ( zip.Mode == ZipStreamMode.Write )
			{
				m_size = (uint)zip.Length;
				m_compSize = (uint)zip.CompressedLength;
				m_crc = (uint)zip.Crc;
				bDirty = true;
				if ( Update != null )
				{
					Update(this, EventArgs.Empty);
				}
			}
		}
	}
	/// <summary>
	/// Orders entries as they stand in the file: existing ones by their local header's offset,
	/// then the new ones, which have no place in the file yet, by name.
	/// </summary>
	internal class ZipFileEntryLocalHeaderComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			ZipFileEntry a = (ZipFileEntry)x;
			ZipFileEntry b = (ZipFileEntry)y;
			if ( a.m_new != b.m_new )
			{
				return a.m_new ? 1 : -1;
			}
			if ( a.m_new )
			{
				return string.CompareOrdinal(a.m_fileName, b.m_fileName);
			}
			return a.m_offsetToLocalHeader.CompareTo(b.m_offsetToLocalHeader);
		}
	}
}
