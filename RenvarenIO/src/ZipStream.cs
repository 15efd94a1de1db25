using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Renvaren.IO
{
	/// <summary>
	/// Specifies whether a ZipStream reads or writes an entry.
	/// </summary>
	public enum ZipStreamMode
	{
		/// <summary>
		/// The stream reads and unpacks an entry of the archive.
		/// </summary>
		Read,
		/// <summary>
		/// The stream packs the data written to it into a temp file.
		/// </summary>
		Write
	}
	/// <summary>
	/// Reads or writes the data of one entry: deflated (method 8) or stored, and with a password
	/// encrypted by the traditional PKWARE cipher. Length and Position count uncompressed bytes.
	/// </summary>
	public class ZipStream : Stream
	{
		#region Private Variables
		private static uint[]	CRC_TABLE = _MakeCrcTable();
		private Stream			m_baseStream;
		private Stream			m_cryptoStream;
		private Stream			m_dataStream;
		private string			m_Name;
		private ZipStreamMode	m_Mode;
		private int				m_compLevel;
		private string			m_password;
		private int				m_checkCrc;
		private bool			m_deflated;
		private bool			m_encrypted;
		private long			m_length;
		private long			m_position;
		private long			m_compLength;
		private uint			m_crc;
		private bool			m_closed;
		private EventHandler	m_closedEvent;
		#endregion
		#region Constructors
		/// <summary>
		/// Creates a stream that reads the entry whose data starts at the archive stream's position.
		/// </summary>
		/// <param name="archive">The archive's stream. Closing this stream leaves it open.</param>
		/// <param name="name">The entry's name.</param>
		/// <param name="mode">ZipStreamMode.Read.</param>
		/// <param name="password">Password of an encrypted entry.</param>
		/// <param name="crc">Its high byte is the check byte of the encryption header.</param>
		public ZipStream(Stream archive, string name, ZipStreamMode mode, string password, int crc)
			: this(archive, name, mode, -1, password, crc)
		{
		}
		/// <summary>
		/// Creates a stream that packs the written data into a temp file.
		/// </summary>
		/// <param name="tempFile">The stream that gets the packed data. Closing this stream closes it.</param>
		/// <param name="name">The entry's name.</param>
		/// <param name="mode">ZipStreamMode.Write.</param>
		/// <param name="compLevel">Compression level from -1 (default) to 9; 0 means stored.</param>
		/// <param name="password">Password; empty or null means no encryption.</param>
		/// <param name="crc">Its high byte is the check byte of the encryption header.</param>
		public ZipStream(Stream tempFile, string name, ZipStreamMode mode, int compLevel, string password, int crc)
		{
			m_baseStream = tempFile;
			m_Name = name;
			m_Mode = mode;
			m_compLevel = compLevel;
			m_password = (password == null) ? "" : password;
			m_checkCrc = crc;
			m_deflated = (compLevel != 0);
			m_encrypted = (m_password != "");
			m_crc = 0xFFFFFFFF;
		}
		#endregion
		#region Events
		/// <summary>
		/// Occurs when the stream is closed.
		/// </summary>
		public event EventHandler Closed {add{m_closedEvent += value;}remove{m_closedEvent -= value;}}
		#endregion
		#region Properties
		/// <summary>
		/// Gets the CRC-32 of the bytes read or written so far.
		/// </summary>
		public int Crc {get{return (int)~m_crc;}}
		internal ZipStreamMode Mode {get{return m_Mode;}}
		/// <summary>
		/// Bytes written to the temp file, known once a written stream is closed.
		/// </summary>
		internal long CompressedLength {get{return m_compLength;}}
		public override bool CanRead {get{return m_Mode == ZipStreamMode.Read && ! m_closed;}}
		public override bool CanWrite {get{return m_Mode == ZipStreamMode.Write && ! m_closed;}}
		public override bool CanSeek {get{return false;}}
		public override long Length {get{return m_length;}}
		public override long Position
		{
			get{return m_position;}
			set{throw new NotSupportedException();}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Builds the chain of streams for the entry's method. The entry calls it when it is opened;
		/// reading checks the encryption header, so a wrong or missing password throws here.
		/// </summary>
		internal void Open(bool deflated, bool encrypted)
		{
			m_deflated = deflated;
			m_encrypted = encrypted;
			Stream s = m_baseStream;
			if ( m_encrypted )
			{
				if ( m_password == "" )
				{
					throw new UnauthorizedAccessException("Password required: " + m_Name);
				}
				byte[] header = new byte[12];
				if ( m_Mode == ZipStreamMode.Read )
				{
					s = m_cryptoStream = new CryptoStream(s, new ZipCrypto(m_password, false), CryptoStreamMode.Read, true);
					if ( _ReadFull(s, header, 0, 12) != 12 || header[11] != (byte)(m_checkCrc >> 24) )
					{
						throw new UnauthorizedAccessException("Invalid password: " + m_Name);
					}
				}
				else
				{
					s = m_cryptoStream = new CryptoStream(s, new ZipCrypto(m_password, true), CryptoStreamMode.Write, true);
					new Random().NextBytes(header);
					header[11] = (byte)(m_checkCrc >> 24);
					s.Write(header, 0, 12);
				}
			}
			if ( m_deflated )
			{
				s = (m_Mode == ZipStreamMode.Read) ?
					new DeflateStream(s, CompressionMode.Decompress, true) :
					new DeflateStream(s, (m_compLevel > 0 && m_compLevel < 6) ? CompressionLevel.Fastest : CompressionLevel.Optimal, true);
			}
			m_dataStream = s;
		}
		/// <summary>
		/// Reads until the request is filled or the entry ends.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if ( m_Mode != ZipStreamMode.Read )
			{
				throw new NotSupportedException();
			}
			if ( m_dataStream == null )
			{
				Open(m_deflated, m_encrypted);
			}
			count = (int)Math.Min(count, m_length - m_position);
			int read = _ReadFull(m_dataStream, buffer, offset, count);
			_UpdateCrc(buffer, offset, read);
			m_position += read;
			return read;
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			if ( m_Mode != ZipStreamMode.Write )
			{
				throw new NotSupportedException();
			}
			if ( m_dataStream == null )
			{
				Open(m_deflated, m_encrypted);
			}
			m_dataStream.Write(buffer, offset, count);
			_UpdateCrc(buffer, offset, count);
			m_position += count;
			m_length += count;
		}
		/// <summary>
		/// Sets the uncompressed size of the entry being read.
		/// </summary>
		public override void SetLength(long value)
		{
			m_length = value;
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}
		public override void Flush()
		{
		}
		protected override void Dispose(bool disposing)
		{
			if ( disposing && ! m_closed )
			{
				m_closed = true;
				if ( m_Mode == ZipStreamMode.Write )
				{
					if ( m_dataStream == null )
					{
						Open(m_deflated, m_encrypted);
					}
					if ( m_deflated )
					{
						m_dataStream.Close();
						if ( m_length == 0 )
						{
							// The framework's deflater writes nothing for no data: an empty final
							// block is written, so that the entry is valid deflate data.
							(m_cryptoStream != null ? m_cryptoStream : m_baseStream).Write(new byte[] {3, 0}, 0, 2);
						}
					}
					if ( m_cryptoStream != null )
					{
						m_cryptoStream.Close();
					}
					m_compLength = m_baseStream.Position;
					m_baseStream.Close();
				}
				if ( m_closedEvent != null )
				{
					m_closedEvent(this, EventArgs.Empty);
				}
			}
			base.Dispose(disposing);
		}
		private static int _ReadFull(Stream s, byte[] buffer, int offset, int count)
		{
			int total = 0;
			int read;
			while ( total < count && (read = s.Read(buffer, offset + total, count - total)) > 0 )
			{
				total += read;
			}
			return total;
		}
		private void _UpdateCrc(byte[] buffer, int offset, int count)
		{
			for ( int i = offset; i < offset + count; i++ )
			{
				m_crc = _Crc32Step(m_crc, buffer[i]);
			}
		}
		/// <summary>
		/// One byte of CRC-32; the cipher's keys use the same step.
		/// </summary>
		private static uint _Crc32Step(uint crc, byte b)
		{
			return CRC_TABLE[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		private static uint[] _MakeCrcTable()
		{
			uint[] table = new uint[256];
			for ( uint n = 0; n < 256; n++ )
			{
				uint c = n;
				for ( int k = 0; k < 8; k++ )
				{
					c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
				}
				table[n] = c;
			}
			return table;
		}
		#endregion
		#region ZipCrypto
		/// <summary>
		/// The traditional PKWARE cipher, byte by byte: three keys made from the password, each
		/// byte XORed with a key stream byte and then mixed into the keys as plain text.
		/// </summary>
		private class ZipCrypto : ICryptoTransform
		{
			private uint	m_key0 = 0x12345678;
			private uint	m_key1 = 0x23456789;
			private uint	m_key2 = 0x34567890;
			private bool	m_encrypt;

			public ZipCrypto(string password, bool encrypt)
			{
				m_encrypt = encrypt;
				foreach ( byte b in new ASCIIEncoding().GetBytes(password) )
				{
					_UpdateKeys(b);
				}
			}
			private void _UpdateKeys(byte b)
			{
				m_key0 = _Crc32Step(m_key0, b);
				m_key1 = (m_key1 + (m_key0 & 0xFF)) * 134775813 + 1;
				m_key2 = _Crc32Step(m_key2, (byte)(m_key1 >> 24));
			}
			public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
			{
				for ( int i = 0; i < count; i++ )
				{
					uint t = m_key2 | 2;
					byte k = (byte)((t * (t ^ 1)) >> 8);
					byte c = input[inputOffset + i];
					byte p = m_encrypt ? c : (byte)(c ^ k);
					output[outputOffset + i] = (byte)(c ^ k);
					_UpdateKeys(p);
				}
				return count;
			}
			public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
			{
				byte[] output = new byte[count];
				TransformBlock(input, inputOffset, count, output, 0);
				return output;
			}
			public int InputBlockSize {get{return 1;}}
			public int OutputBlockSize {get{return 1;}}
			public bool CanTransformMultipleBlocks {get{return true;}}
			public bool CanReuseTransform {get{return false;}}
			public void Dispose()
			{
			}
		}
		#endregion
	}
}
