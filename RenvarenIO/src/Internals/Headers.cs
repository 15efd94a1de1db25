using System;
using System.IO;
using System.Text;

namespace Renvaren.IO.Internals
{
	/// <summary>
	/// Errors of the archive's own readers and writers.
	/// </summary>
	internal enum ZipArchiveError
	{
		OK,
		NotFound,
		Read,
		Corrupt,
		InvalidSignature,
		NoMultiPart
	}
	/// <summary>
	/// State of an entry, kept apart from the ZIP format's own flag bits.
	/// </summary>
	[Flags]
	internal enum ZipFileFlags
	{
		ZipEntry_Directory	= 0x01,
		ZipEntry_Encrypted	= 0x02,
		ZipEntry_Extended	= 0x04,
		ZipEntry_Deflated	= 0x08,
		ZipEntry_Stored		= 0x10
	}
	/// <summary>
	/// The local file header: 30 fixed bytes, little-endian, followed by the name and extra field.
	/// The DOS time is the low and the DOS date the high word of m_modDate.
	/// </summary>
	internal class LocalFileHeader
	{
		public uint		m_sig = 0x04034b50;
		public ushort	m_version = 20;
		public ushort	m_flags;
		public ushort	m_compMethod;
		public uint		m_modDate;
		public uint		m_crc32;
		public uint		m_compSize;
		public uint		m_size;
		public ushort	m_nameLength;
		public ushort	m_extraLength;

		public int Read(Stream s)
		{
			byte[] b = new byte[30];
			int read = s.Read(b, 0, 30);
			if ( read != 30 )
			{
				return read;
			}
			m_sig			= BitConverter.ToUInt32(b, 0);
			m_version		= BitConverter.ToUInt16(b, 4);
			m_flags			= BitConverter.ToUInt16(b, 6);
			m_compMethod	= BitConverter.ToUInt16(b, 8);
			m_modDate		= BitConverter.ToUInt32(b, 10);
			m_crc32			= BitConverter.ToUInt32(b, 14);
			m_compSize		= BitConverter.ToUInt32(b, 18);
			m_size			= BitConverter.ToUInt32(b, 22);
			m_nameLength	= BitConverter.ToUInt16(b, 26);
			m_extraLength	= BitConverter.ToUInt16(b, 28);
			return read;
		}
		public void Write(Stream s)
		{
			BinaryWriter w = new BinaryWriter(s);
			w.Write(m_sig);
			w.Write(m_version);
			w.Write(m_flags);
			w.Write(m_compMethod);
			w.Write(m_modDate);
			w.Write(m_crc32);
			w.Write(m_compSize);
			w.Write(m_size);
			w.Write(m_nameLength);
			w.Write(m_extraLength);
			w.Flush();
		}
	}
	/// <summary>
	/// A central directory record: 46 fixed bytes followed by the name, extra field and comment.
	/// </summary>
	internal class CentralDirectoryHeader
	{
		public uint		m_sig = 0x02014b50;
		public ushort	m_versionMadeBy = 20;
		public ushort	m_versionNeeded = 20;
		public ushort	m_flags;
		public ushort	m_compMethod;
		public uint		m_modDate;
		public uint		m_crc32;
		public uint		m_compSize;
		public uint		m_size;
		public ushort	m_nameLength;
		public ushort	m_extraLength;
		public ushort	m_commentLength;
		public ushort	m_diskNumberStart;
		public ushort	m_internalAttr;
		public uint		m_externalAttr;
		public int		m_offsetToLocalHeader;

		public int Read(Stream s)
		{
			byte[] b = new byte[46];
			int read = s.Read(b, 0, 46);
			if ( read != 46 )
			{
				return read;
			}
			m_sig				= BitConverter.ToUInt32(b, 0);
			m_versionMadeBy		= BitConverter.ToUInt16(b, 4);
			m_versionNeeded		= BitConverter.ToUInt16(b, 6);
			m_flags				= BitConverter.ToUInt16(b, 8);
			m_compMethod		= BitConverter.ToUInt16(b, 10);
			m_modDate			= BitConverter.ToUInt32(b, 12);
			m_crc32				= BitConverter.ToUInt32(b, 16);
			m_compSize			= BitConverter.ToUInt32(b, 20);
			m_size				= BitConverter.ToUInt32(b, 24);
			m_nameLength		= BitConverter.ToUInt16(b, 28);
			m_extraLength		= BitConverter.ToUInt16(b, 30);
			m_commentLength		= BitConverter.ToUInt16(b, 32);
			m_diskNumberStart	= BitConverter.ToUInt16(b, 34);
			m_internalAttr		= BitConverter.ToUInt16(b, 36);
			m_externalAttr		= BitConverter.ToUInt32(b, 38);
			m_offsetToLocalHeader = BitConverter.ToInt32(b, 42);
			return read;
		}
		public void Write(Stream s)
		{
			BinaryWriter w = new BinaryWriter(s);
			w.Write(m_sig);
			w.Write(m_versionMadeBy);
			w.Write(m_versionNeeded);
			w.Write(m_flags);
			w.Write(m_compMethod);
			w.Write(m_modDate);
			w.Write(m_crc32);
			w.Write(m_compSize);
			w.Write(m_size);
			w.Write(m_nameLength);
			w.Write(m_extraLength);
			w.Write(m_commentLength);
			w.Write(m_diskNumberStart);
			w.Write(m_internalAttr);
			w.Write(m_externalAttr);
			w.Write(m_offsetToLocalHeader);
			w.Flush();
		}
	}
	/// <summary>
	/// The end of central directory record. Read starts after its signature and reads 18 bytes and
	/// the comment; Write writes the whole record at the stream's position. m_offset is where the
	/// record stands in the file, and is not part of it.
	/// </summary>
	internal class EndDirectoryHeader
	{
		public ushort	m_diskNumber;
		public ushort	m_centralDirectoryStartDiskNumber;
		public ushort	m_numEntries;
		public ushort	m_totalNumEntries;
		public int		m_size;
		public int		m_offsetToStart;
		public string	m_comment = "";
		public int		m_offset;

		public int Read(Stream s)
		{
			byte[] b = new byte[18];
			int read = s.Read(b, 0, 18);
			if ( read != 18 )
			{
				return read;
			}
			m_diskNumber						= BitConverter.ToUInt16(b, 0);
			m_centralDirectoryStartDiskNumber	= BitConverter.ToUInt16(b, 2);
			m_numEntries						= BitConverter.ToUInt16(b, 4);
			m_totalNumEntries					= BitConverter.ToUInt16(b, 6);
			m_size								= BitConverter.ToInt32(b, 8);
			m_offsetToStart						= BitConverter.ToInt32(b, 12);
			byte[] comment = new byte[BitConverter.ToUInt16(b, 16)];
			m_comment = new ASCIIEncoding().GetString(comment, 0, s.Read(comment, 0, comment.Length));
			return read;
		}
		public void Write(Stream s)
		{
			byte[] comment = new ASCIIEncoding().GetBytes(m_comment == null ? "" : m_comment);
			BinaryWriter w = new BinaryWriter(s);
			w.Write((uint)0x06054b50);
			w.Write(m_diskNumber);
			w.Write(m_centralDirectoryStartDiskNumber);
			w.Write(m_numEntries);
			w.Write(m_totalNumEntries);
			w.Write(m_size);
			w.Write(m_offsetToStart);
			w.Write((ushort)comment.Length);
			w.Write(comment);
			w.Flush();
		}
	}
	/// <summary>
	/// The data descriptor that follows the data of an entry whose sizes and CRC come after it.
	/// </summary>
	internal class ExtendedFileHeader
	{
		public uint		m_crc32;
		public uint		m_compSize;
		public uint		m_size;

		public void Write(Stream s)
		{
			BinaryWriter w = new BinaryWriter(s);
			w.Write((uint)0x08074b50);
			w.Write(m_crc32);
			w.Write(m_compSize);
			w.Write(m_size);
			w.Flush();
		}
	}
}
