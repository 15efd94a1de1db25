using System;
using System.IO;

namespace Renvaren.IO
{
	/// <summary>
	/// Specifies how ZipArchive.OpenFile opens an entry.
	/// </summary>
	public enum ZipFileMode
	{
		/// <summary>
		/// Adds a new entry. It throws System.IO.IOException if the entry exists.
		/// </summary>
		Add,
		/// <summary>
		/// Replaces an existing entry. It throws System.IO.FileNotFoundException if the entry doesn't exist.
		/// </summary>
		Replace,
		/// <summary>
		/// Replaces the entry if it exists, otherwise adds it.
		/// </summary>
		AddReplace,
		/// <summary>
		/// Opens an existing entry for reading.
		/// </summary>
		Extract
	}
	/// <summary>
	/// Represents the method that handles the ZipArchive.PasswordRequired event.
	/// </summary>
	public delegate void PasswordRequiredHandler(object sender, PasswordEventArgs e);
	/// <summary>
	/// Represents the method called while files are added or extracted.
	/// </summary>
	/// <param name="sender">The ZipArchive.</param>
	/// <param name="fileName">The entry being added or extracted.</param>
	/// <param name="percent">How much of the file is done, from 0 to 100.</param>
	public delegate void ProgressDelegate(object sender, string fileName, int percent);
	/// <summary>
	/// Provides data for the ZipArchive.PasswordRequired event.
	/// </summary>
	public class PasswordEventArgs : EventArgs
	{
		private string	m_fileName;
		private string	m_password;

		/// <summary>
		/// Creates the arguments for an entry.
		/// </summary>
		/// <param name="fileName">Name of the encrypted entry.</param>
		public PasswordEventArgs(string fileName)
		{
			m_fileName = fileName;
			m_password = "";
		}
		/// <summary>
		/// Gets the name of the encrypted entry.
		/// </summary>
		public string FileName
		{
			get{return m_fileName;}
		}
		/// <summary>
		/// Sets or gets the password used to open the entry.
		/// </summary>
		public string Password
		{
			set{m_password = value;}
			get{return m_password;}
		}
	}
	/// <summary>
	/// Attributes of an entry, as returned by ZipArchive.GetAttributes.
	/// </summary>
	public class ZipFileAttributes
	{
		private FileAttributes	m_attributes;
		private uint			m_compSize;
		private int				m_crc;
		private DateTime		m_modDate;
		private uint			m_size;

		internal void SetAttributes(FileAttributes attributes) {m_attributes = attributes;}
		internal void SetCompressedSize(uint compSize) {m_compSize = compSize;}
		internal void SetCrc(int crc) {m_crc = crc;}
		internal void SetModificationDate(DateTime modDate) {m_modDate = modDate;}
		internal void SetSize(uint size) {m_size = size;}

		/// <summary>
		/// Gets the entry's attributes: Directory, Encrypted, Compressed (deflated) or Archive (stored).
		/// </summary>
		public FileAttributes Attributes {get{return m_attributes;}}
		/// <summary>
		/// Gets the entry's size in the archive.
		/// </summary>
		public uint CompressedSize {get{return m_compSize;}}
		/// <summary>
		/// Gets the entry's CRC.
		/// </summary>
		public int Crc {get{return m_crc;}}
		/// <summary>
		/// Gets the entry's modification date.
		/// </summary>
		public DateTime ModificationDate {get{return m_modDate;}}
		/// <summary>
		/// Gets the entry's uncompressed size.
		/// </summary>
		public uint Size {get{return m_size;}}
	}
	/// <summary>
	/// The exception thrown when an entry's data does not match its CRC.
	/// </summary>
	public class ArchiveCorruptedException : IOException
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public ArchiveCorruptedException(string message) : base(message)
		{
		}
	}
}
