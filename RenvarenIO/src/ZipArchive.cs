using System;
using System.Text;
using System.IO;
using System.Collections;

using Renvaren.IO;
using Renvaren.IO.Internals;

namespace Renvaren.IO
{
	#region ZipArchive Functions
	/// <summary>
	/// Specifies possible states of ZipArchive.
	/// </summary>
	public enum ZipArchiveMode
	{
		/// <summary>
		/// Specifies that a new archive to be created. If archive exist, it overwrites it.
		/// </summary>
		Create,
		/// <summary>
		/// Specifies that a new archive to be created. If archive exist, it throws exception System.IO.IOException.
		/// </summary>
		CreateNew,
		/// <summary>
		/// Specifies that an existing archive to be opened.
		/// </summary>
		Open
	}
	/// <summary>
	/// Represents a ZIP file.
	/// </summary>
	public class ZipArchive
	{
		#region Private Variables
		#region ZipArchive Variables
		private string 			m_Name;
		private Stream			m_parentStream;			
		private ArrayList 	m_zipEntries;
		private ZipArchiveMode	m_Mode;	
		private string 			m_Comment;
		private bool			m_bDirty;
		private bool			m_autoUpdate;
		private bool			m_caseSensitive;
		private string			m_Temp;
		private ArrayList		m_tempFiles;
		private static int 		BLOCK_SIZE = 16384;
		private byte[]	 		BLOCK;
		#endregion
		#region ZipArchive Events
		private PasswordRequiredHandler	m_passwordRequired;
		private EventHandler			m_updating;
		private EventHandler			m_updated;
		#endregion
		#endregion
		#region ZipArchive Events
		/// <summary>
		/// Occurs when Renvaren.IO.ZipStream needs a password for getting access to a compressed file.
		/// </summary>
		public event PasswordRequiredHandler PasswordRequired {add{m_passwordRequired += value;}remove{m_passwordRequired -= value;}}
		/// <summary>
		/// Occurs when zip archive is ready to be updated.
		/// </summary>
		public event EventHandler Updating {add{m_updating += value;}remove{m_updating -= value;}}
		/// <summary>
		/// Occurs when zip archive has been updated.
		/// </summary>
		public event EventHandler Updated {add{m_updated += value;}remove{m_updated -= value;}}
		#endregion
		#region ZipArchive Constructors/Destructor
		/// <summary>
		/// Runs once per process, before the first use of the type, and blocks until the notice is
		/// closed.
		/// </summary>
		static ZipArchive()
		{
			System.Windows.Forms.MessageBox.Show("This is the evaluation version of the Renvaren Zip .NET.\r\n\r\nUse of this control is limited to evaluation purposes.\r\n\r\nTo buy, visit \r\nhttp://www.renvaren.example\r\n\r\nCopyright (c) 2005 Renvaren", "Evaluation version");
		}
		/// <summary>
		/// Creates ZipArchive object using the specified mode and share option. If the file path doesn't exist, it creates it. 
		/// If the current path in mode is ZipArchiveMode.Open ZipArchive continues work with current archive, else it create new archive on the path.
		/// </summary>
		/// <param name="path">Path of a ZIP file that is to be opened or created.</param>
		/// <param name="mode">Specifies whether to append to the current archive or create a new one.</param>
		/// <param name="share">One of the FileShare values specifying the type of access other implementations will have to the ZIP file.</param>
		public ZipArchive(string path, ZipArchiveMode mode, FileShare share)
		{
			#region Init Variables
			m_Name 					= null;
			m_parentStream 			= null;			
			m_zipEntries			= null;
			m_Mode					= ZipArchiveMode.Open;
			m_Comment				= "";
			m_bDirty				= false;
			m_autoUpdate			= false;
			m_caseSensitive			= false;
			m_Temp					= System.IO.Path.GetTempPath();
			m_tempFiles				= new ArrayList();
			BLOCK					= new byte[BLOCK_SIZE];
			#endregion

			m_Name = path;

			if ( ! m_Temp.EndsWith("\\") )
			{
				m_Temp += "\\";
			}

			#region Open/Create file
			m_Mode = mode;
			FileMode fileMode = 
				(mode == ZipArchiveMode.Open) ? 
				FileMode.Open : 
				(mode == ZipArchiveMode.Create) ? 
				FileMode.Create : 
				FileMode.CreateNew;
			
			// The archive is opened read-write in every mode because Update rewrites the file in
			// place; share comes from the caller, and Create and Open both pass FileShare.None.
			m_parentStream = new FileStream(path, fileMode, FileAccess.ReadWrite, share);
			#endregion

			#region Read archive
			// The file is closed again when it cannot be read as an archive.
			try
			{
				EndDirectoryHeader	ecdr = new EndDirectoryHeader();
				ZipArchiveError 	err;
				// A new or empty file has no end-of-central-directory record, so one is written at
				// once. The rest of the constructor can then treat it like any other archive with zero
				// entries. A file with data but no record is not an archive, and is left as it is.
				if ( (err = _ReadEndCentralDir(ecdr)) == ZipArchiveError.NotFound && m_parentStream.Length == 0 )
				{
					_WriteEndCentralDir(ecdr);
				}
				else if ( err != ZipArchiveError.OK )
				{
					throw new IOException(err.ToString());
				}

				m_zipEntries = new ArrayList();
				if ( (err = _GetZipFileList(ecdr)) != ZipArchiveError.OK )
				{
					throw new IOException(err.ToString());
				}
				// Entries stay sorted with ZipFileEntryLocalHeaderComparer from here on. Update walks
				// them in that order and relies on it to shift each local block by the running byte
				// counts.
				m_zipEntries.Sort(new ZipFileEntryLocalHeaderComparer());

				m_Comment = ecdr.m_comment;
			}
			catch
			{
				m_parentStream.Close();
				throw;
			}
			#endregion
		}
		/// <summary>
		/// Creates new ZIP file in the specified path.
		/// </summary>
		/// <param name="path">Path of a ZIP file.</param>
		/// <param name="overwrite">Whether to overwrite an existing file or not.</param>
		/// <returns>Created ZipArchive object.</returns>
		public static ZipArchive Create (string path, bool overwrite)
		{
			return new ZipArchive(path, overwrite ? ZipArchiveMode.Create : ZipArchiveMode.CreateNew, FileShare.None);
		}
		/// <summary>
		/// Opens the specified path ZIP file.
		/// </summary>
		/// <param name="path">Path of a ZIP file that is to be opened.</param>
		/// <returns>Opened ZipArchive object.</returns>
		public static ZipArchive Open(string path) 
		{
			return new ZipArchive(path, ZipArchiveMode.Open, FileShare.None);
		} 
		#endregion
		#region Public Methods
		#region OpenFile
		/// <summary>
		/// Opens a specified file in the ZIP file with the specified mode.
		/// </summary>
		/// <param name="fileName">Name of the entry to be opened.</param>
		/// <param name="mode">ZIP archive mode.</param>
		/// <returns>Created a ZipStream object.</returns>
		public ZipStream OpenFile (string fileName, ZipFileMode mode)
		{
			return OpenFile(fileName, mode, "", -1);
		}
		/// <summary>
		/// Opens a specified file in the ZIP file using with the specified mode and password.
		/// </summary>
		/// <param name="fileName">Name of the entry to be opened.</param>
		/// <param name="mode">ZIP archive mode.</param>
		/// <param name="password">Password.</param>
		/// <returns>Created a ZipStream object.</returns>
		public ZipStream OpenFile (string fileName, ZipFileMode mode, string password)
		{
			return OpenFile(fileName, mode, password, -1);
		}
		/// <summary>
		/// Creates a specified file in the ZIP file with the specified mode and compression level.
		/// </summary>
		/// <param name="fileName">Name of the entry to be opened.</param>
		/// <param name="mode">ZIP archive mode.</param>
		/// <param name="compLevel">Compression level. Allowed values are -1 to 9 (max compression); 0 means no compression.</param>
		/// <returns>Created a ZipStream object.</returns>
		public ZipStream OpenFile (string fileName, ZipFileMode mode, int compLevel)
		{
			return OpenFile (fileName, mode, "", compLevel);
		}
		/// <summary>
		/// Creates a specified file in the ZIP file with the specified mode, password and compression level.
		/// </summary>
		/// <param name="fileName">Name of the entry to be opened.</param>
		/// <param name="mode">ZIP archive mode.</param>
		/// <param name="password">Password.</param>
		/// <param name="compLevel">Compression level. Allowed values are -1 to 9 (max compression); 0 means no compression.</param>
		/// <returns>Created a ZipStream object.</returns>
		public ZipStream OpenFile (string fileName, ZipFileMode mode, string password, int compLevel)
		{
			ZipStream 			zip = null;
			ZipFileEntry		entry = null;

			fileName = _ParsePath(fileName);
			entry = _GetZipFileEntry(fileName);
			bool bDir = (entry == null) ? false : ((entry.m_flags & ZipFileFlags.ZipEntry_Directory) != 0);
			if ( bDir )
			{
				return null;
			}

			if ( mode == ZipFileMode.Extract )
			{
				#region Open
				if ( entry == null )
				{
					throw new FileNotFoundException(fileName);
				}
				LocalFileHeader	lfh = new LocalFileHeader();
				m_parentStream.Seek(entry.m_offsetToLocalHeader, SeekOrigin.Begin);
				lfh.Read(m_parentStream);
				// Data starts after the 30-byte fixed local header plus the name and extra field.
				// Their lengths come from the local header, which can differ from the central
				// directory copy.
				m_parentStream.Seek(entry.m_offsetToLocalHeader + 30 + lfh.m_nameLength + lfh.m_extraLength, SeekOrigin.Begin);

				bool bEncr = (entry.m_flags & ZipFileFlags.ZipEntry_Encrypted) != 0;
				// The PasswordRequired handler, when present, overrides any password the caller
				// passed.
				if ( bEncr && m_passwordRequired != null )
				{
					PasswordEventArgs args = new PasswordEventArgs(entry.m_fileName);
					m_passwordRequired(this, args);
					password = args.Password;					
				}
					
				// With the extended flag set, the CRC is not known before the data is written.
				// Writer and reader both pass the DOS time shifted into the high word instead (see
				// the write path below), so these two values must stay in step.
				uint crc = ((entry.m_flags & ZipFileFlags.ZipEntry_Extended) == 0) ? 
					lfh.m_crc32 : 
					_DatetimeToMSDosTime(entry.m_modDate) << 16;
				zip = new ZipStream(m_parentStream, entry.m_fileName, ZipStreamMode.Read, password, (int)crc);
				// An entry with a data descriptor may have zero sizes in its local header, so the
				// central directory's size is used.
				zip.SetLength(entry.m_size);
				#endregion
			}
			else
			{
				#region Open/Create
				fileName = _ParsePath(fileName);
				if ( fileName.StartsWith("\\") )
				{
					fileName.Remove(0, 1);
				}

				ZipFileMode	tmpMode = mode;
				switch( mode )
				{
					case ZipFileMode.Add:
						if ( entry != null )
						{
							throw new IOException("File already exist: " + fileName);
						}
						break;
					case ZipFileMode.Replace:
						if ( entry == null )
						{
							throw new FileNotFoundException("File not found: " + fileName);
						}
						break;
					case ZipFileMode.AddReplace:
						if ( entry == null )
						{
							tmpMode = ZipFileMode.Add;
						}
						else
						{
							tmpMode = ZipFileMode.Replace;
						}
						break;
				}

				// Replace is done as delete-then-add. The old entry is only flagged as removed,
				// and its bytes are dropped on the next Update.
				if ( tmpMode == ZipFileMode.Replace )
				{
					Delete(fileName);
					tmpMode = ZipFileMode.Add;
				}

				if ( tmpMode != ZipFileMode.Add )
				{
					throw new NotSupportedException("Unknown status");
				}

				entry = _CreateZipFileEntry(fileName, false);
				// Data is written to a temp file first and copied into the archive only on Update,
				// so the archive itself is not touched while the stream is open.
				entry.m_tempFile = _GetTempFileName();
				entry.m_flags |= (compLevel == 0) ? 0 : ZipFileFlags.ZipEntry_Deflated;
				// Encrypted entries also get the extended flag, so sizes and CRC go into a
				// descriptor written after the data.
				entry.m_flags |= (password == "" || password == null) ? 0 : (ZipFileFlags.ZipEntry_Encrypted | ZipFileFlags.ZipEntry_Extended);
				FileStream f = new FileStream(entry.m_tempFile, FileMode.Create, FileAccess.Write, FileShare.None);
				zip = new ZipStream(f, entry.m_fileName, ZipStreamMode.Write, compLevel, password, (int)_DatetimeToMSDosTime(entry.m_modDate) << 16);

				m_zipEntries.Add(entry);
				m_zipEntries.Sort(new ZipFileEntryLocalHeaderComparer());
				#endregion
			}

			// OnClose and OnOpen let Delete refuse an entry whose stream is still open.
			zip.Closed += new EventHandler(entry.OnClose);
			entry.OnOpen(zip);
			return zip;
		}
		#endregion
		#region Close
		/// <summary>
		/// Closes current archive.
		/// </summary>
		public void Close()
		{
			// Open streams are closed first so their data and sizes reach the entries before
			// Update writes the central directory. The temp files are removed only after the
			// archive stream is closed. A copy of the list is walked, as a closed stream can
			// start an Update, which sorts the list.
			foreach ( ZipFileEntry entry in m_zipEntries.ToArray() )
			{
				if ( entry.m_stream != null )
				{
					entry.m_stream.Close();
				}
			}
			Update();
			m_parentStream.Close();
			m_zipEntries.Clear();
			m_zipEntries = null;
			CleanTemp();
		}
		#endregion
		#region GetEntryName
		/// <summary>
		/// Returns the name of an entry on the specified path.
		/// </summary>
		/// <param name="path">Entry path.</param>
		/// <returns>File or directory's name.</returns>
		public string GetEntryName (string path)
		{
			if ( path.EndsWith("\\") )
			{
				path = path.Remove(path.Length - 1, 1);
			}
			return System.IO.Path.GetFileName(path);
		}
		#endregion
		#region GetEntryParent
		/// <summary>
		/// Returns the parenrt of an entry on the specified path.
		/// </summary>
		/// <param name="path">Entry path.</param>
		/// <returns>Files or directories' parenrt.</returns>
		public string GetEntryParent(string path) 
		{
			if ( path.EndsWith("\\") )
			{
				path = path.Remove(path.Length - 1, 1);
			}
			// The root, empty once its backslash is removed, is its own parent.
			path = (path == "") ? null : System.IO.Path.GetDirectoryName(path)?.Replace('/', '\\');
			if ( path == null || path == "" || ! path.EndsWith("\\") )
			{
				path += "\\";
			}
			return path;
		}
		#endregion
		#region GetFiles
		/// <summary>
		/// Returns all files from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a files.</param>
		/// <returns>Array of files from the specified path.</returns>
		public string[] GetFiles (string path)
		{
			return GetFiles (path, "*");
		}
		/// <summary>
		/// Returns the files which correspond to the specified search pattern from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a files.</param>
		/// <param name="searchPattern">Search pattern. '*' means matches any string, '?' means matches any single character.</param>
		/// <returns>Array of files corresponding to the specified search pattern from the specified path.</returns>
		public string[] GetFiles(string path, string searchPattern) 
		{
			return _GetEntries(path, searchPattern, false, true);
		}
		#endregion
		#region GetDirectories
		/// <summary>
		/// Returns all directories from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a directories.</param>
		/// <returns>Array of directories from the specified path.</returns>
		public string[] GetDirectories (string path)
		{
			return GetDirectories (path, "*");
		}
		/// <summary>
		/// Returns the directories which correspond to the specified search pattern from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a directories.</param>
		/// <param name="searchPattern">Search pattern. '*' means matches any string, '?' means matches any single character.</param>
		/// <returns>Array of directories corresponding to the specified search pattern from the specified path.</returns>
		public string[] GetDirectories(string path, string searchPattern) 
		{
			return _GetEntries(path, searchPattern, true, false);
		}
		#endregion
		#region GetFileSystemEntries
		/// <summary>
		/// Returns all files and all directories from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a directories and files.</param>
		/// <returns>Array of directories and files from the specified path.</returns>
		public string[] GetFileSystemEntries (string path)
		{
			return GetFileSystemEntries (path, "*");
		}
		/// <summary>
		/// Returns the files and the directories which correspond to the specified search pattern from the specified path.
		/// </summary>
		/// <param name="path">Path where to search for a files and directories.</param>
		/// <param name="searchPattern">Search pattern. '*' means matches any string, '?' means matches any single character.</param>
		/// <returns>Array of files and directories corresponding to the specified search pattern from the specified path.</returns>
		public string[] GetFileSystemEntries(string path, string searchPattern) 
		{
			return _GetEntries(path, searchPattern, true, true);
		}
		#endregion
		#region GetAllEntries
		/// <summary>
		/// Returns all entries stored in current archive.
		/// </summary>
		/// <returns>Array of entries stored in current archive.</returns>
		public string[] GetAllEntries()
		{
			ZipFileEntry	ze = null;
			ArrayList strAlEntries	= new ArrayList();

			for ( int i = 0; i < m_zipEntries.Count; i++ )
			{
				ze = (ZipFileEntry)m_zipEntries[i];
				if ( ! ze.IsRemoved() )
				{
					strAlEntries.Add(ze.GetName(true));
				}
			}

			return (string[])strAlEntries.ToArray(typeof(string));
		}
		#endregion
		#region GetDirectoryRoot
		/// <summary>
		/// Returns the root directory of current archive.
		/// </summary>
		/// <returns>Current archive's root directory.</returns>
		public string GetDirectoryRoot()
		{
			return "\\";
		}
		#endregion
		#region CleanTemp
		/// <summary>
		/// Deletes the temporaly files this archive created in the temporaly path.
		/// </summary>
		public void CleanTemp()
		{
			// Only the temp files of this archive are deleted; another open archive may still
			// need its own.
			foreach ( string file in m_tempFiles )
			{
				File.Delete(file);
			}
			m_tempFiles.Clear();
		}
		#endregion
		#region GetAttributes
		/// <summary>
		/// Retrieves an attributes of a specified file.
		/// </summary>
		/// <param name="fileName">Entry path.</param>
		/// <returns>Entry attributes.</returns>
		public ZipFileAttributes GetAttributes (string fileName) 
		{
			ZipFileAttributes attr = null;

			fileName = _ParsePath(fileName);
			if ( fileName == "\\" )
			{
				attr = new ZipFileAttributes();
				attr.SetAttributes(FileAttributes.Directory);
				attr.SetCompressedSize(0);
				attr.SetCrc(0);
				attr.SetModificationDate(System.DateTime.Now);
				attr.SetSize(0);
			}
			else
			{							
				ZipFileEntry entry = _GetZipFileEntry(fileName);
				if ( entry == null )
				{
					throw new FileNotFoundException(fileName);
				}

				attr = new ZipFileAttributes();
				FileAttributes attrs = 0x0;
				if ( (entry.m_flags & ZipFileFlags.ZipEntry_Directory) != 0 )
				{
					attrs |= FileAttributes.Directory;
				}
				if ( (entry.m_flags & ZipFileFlags.ZipEntry_Encrypted) != 0 )
				{
					attrs |= FileAttributes.Encrypted;
				}
				if ( (entry.m_flags & ZipFileFlags.ZipEntry_Stored) != 0 )
				{
					attrs |= FileAttributes.Archive;
				}
				if ( (entry.m_flags & ZipFileFlags.ZipEntry_Deflated) != 0 )
				{
					attrs |= FileAttributes.Compressed;
				}
				attr.SetAttributes(attrs);
				attr.SetCompressedSize(entry.m_compSize);
				attr.SetCrc((int)entry.m_crc);
				attr.SetModificationDate(entry.m_modDate);
				attr.SetSize(entry.m_size);
			}

			return attr;
		}
		#endregion
		#region GetCrc
		/// <summary>
		/// Returns a CRC of a specified file.
		/// </summary>
		/// <param name="fileName">Entry path.</param>
		/// <returns>Entry's CRC.</returns>
		public int GetCrc(string fileName)
		{
			ZipFileEntry entry = _GetZipFileEntry(fileName);
			if ( entry == null )
			{
				throw new FileNotFoundException(fileName);
			}
			return (int)entry.m_crc;
		}
		#endregion
		#region GetModificationTime
		/// <summary>
		/// Returns the modification date of the specified file.
		/// </summary>
		/// <param name="fileName">Entry path.</param>
		/// <returns>Entrys' modification date.</returns>
		public System.DateTime GetModificationTime(string fileName)
		{
			ZipFileEntry entry = _GetZipFileEntry(fileName);
			if ( entry == null )
			{
				throw new FileNotFoundException(fileName);
			}
			return entry.m_modDate;
		}
		#endregion
		#region CreateDirectory
		/// <summary>
		/// Creates a new directory with the specified name and path.
		/// </summary>
		/// <param name="path">Directory's path and name.</param>
		public void CreateDirectory(string path)
		{
			path = _ParsePath(path);
			if ( ! path.EndsWith("\\") )
			{
				path += "\\";
			}
			string parentPath = GetEntryParent(path);
			// Parents are created first, from the root down, so every directory on the path exists
			// as its own entry.
			if ( parentPath != "\\" )
			{
				CreateDirectory(parentPath);
			}

			if ( Exist (path) )
			{
				return;
			}

			ZipFileEntry entry = _CreateZipFileEntry(path, true);
			m_zipEntries.Add(entry);
			m_zipEntries.Sort(new ZipFileEntryLocalHeaderComparer());
			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion
		#region Exist
		/// <summary>
		/// Returns whether the specified directory exists.
		/// </summary>
		/// <param name="path">Directory's path and name.</param>
		/// <returns><b>True</b> whether the specified directory exists, otherwise <b>false</b>.</returns>
		public  bool Exist (string path) 
		{
			// An empty path or the root always counts as existing.
			if ( path == "" || path == "\\" )
			{
				path = null;
			}
			if ( path != null && _GetZipFileEntry(path) == null )
			{
				return false;
			}
			return true;
		}
		#endregion
		#region Delete
		private void _DeleteRecursive(string path)
		{
			string[] directories = GetDirectories(path);
			foreach ( string dir in directories )
			{
				_DeleteRecursive(dir);
				Delete(dir);
			}
			string[] files = GetFiles(path);
			foreach ( string file in files )
			{
				Delete(file);
			}
		}
		/// <summary>
		/// Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
		/// </summary>
		/// <param name="path">Directory's path and name.</param>
		/// <param name="recursive"><b>True</b> to remove directories, subdirectories, and files in path; otherwise, <b>false</b>.</param>		
		public void Delete(string path, bool recursive)
		{
			// Auto-update is suspended so each entry removal does not rewrite the whole archive.
			// It is restored, and one Update runs, at the end.
			bool bTmpAuto = m_autoUpdate;
			m_autoUpdate = false;
			// AutoUpdate is restored even when deleting fails.
			try
			{
				if ( recursive )
				{
					path = _ParsePath(path);
					ZipFileEntry entry = _GetZipFileEntry(path);
					if  ( entry == null )
					{
						throw new DirectoryNotFoundException(path);
					}
					if ( entry.IsDirectory() )
					{
						_DeleteRecursive(path);
					}
					
				}
				Delete(path);
			}
			finally
			{
				m_autoUpdate = bTmpAuto;
			}
			if ( m_autoUpdate )
			{
				Update();
			}
		}
		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="path">Fiel path (pathname).</param>
		public void Delete(string path)
		{
			path = _ParsePath(path);
			ZipFileEntry entry = _GetZipFileEntry(path);
			if ( entry == null )
			{
				throw new FileNotFoundException(path);
			}
			// A directory can be removed only once it has no listed children. The recursive
			// overload empties it first.
			if ( entry.IsDirectory () &&  GetFileSystemEntries(path).Length > 0 )
			{
				throw new IOException ("Directory is not empty.");
			}
			if ( entry.IsOpened () )
			{
				throw new IOException ("File is opened.");
			}
			entry.Remove();
			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion
		#region Move
		/// <summary>
		/// Moves the directory or file from one to another location.
		/// </summary>
		/// <param name="sourceDirName">The source directory or file name. This can be relative pathe.</param>
		/// <param name="destDirName">The destination directory name.</param>
		public void Move(string sourceDirName, string destDirName)
		{
			#region Check for errors
			string source		= _ParsePath(sourceDirName);
			string destination	= _ParsePath(destDirName);

			if ( source.EndsWith("\\") )
			{
				source = source.Remove(source.Length - 1, 1);
			}
			if ( destination.EndsWith("\\") )
			{
				destination = destination.Remove(destination.Length - 1, 1);
			}
			if ( source.StartsWith("\\") )
			{
				source = source.Remove(0, 1);
			}
			if ( destination.StartsWith("\\") )
			{
				destination = destination.Remove(0, 1);
			}

			if ( source == "" || destination == "" )
			{
				throw new System.ArgumentException();
			}

			string destination2 = destination;

			if ( ! m_caseSensitive )
			{
				source = source.ToLower();
				destination = destination.ToLower();
			}

			ZipFileEntry entry = _GetZipFileEntry(source);
			if ( entry == null )
			{
				throw new FileNotFoundException(source);
			}
			if ( source == destination )
			{
				return;
			}
			#endregion

			if ( entry.IsDirectory() )
			{
				string[] source_arr = source.Split('\\');
				string[] dest_arr = destination.Split('\\');
				// A directory cannot move to a path with more segments than its own.
				if ( dest_arr.Length > source_arr.Length )
				{
					throw new ArgumentException("Invalid directory: " + destination2);
				}

				while ( true )
				{
					// The source itself and every entry under it are renamed, keeping the part
					// after the prefix. A sibling whose name only begins alike is left alone.
					foreach ( ZipFileEntry entry2 in m_zipEntries )
					{
						if ( (entry2.GetName(m_caseSensitive) + "\\").StartsWith(source + "\\") )
						{
							entry2.Rename(
								destination2 + entry2.GetName(true).Remove(0, source.Length)
								);
						}
					}

					source_arr = source.Split('\\');
					dest_arr = destination.Split('\\');

					source = GetEntryParent(source);
					if ( source.EndsWith("\\") )
					{
						source = source.Remove(source.Length - 1, 1);
					}
					if ( source == "" )
					{
						break;
					}
					if ( dest_arr.Length == source_arr.Length )
					{
						destination2 = GetEntryParent(destination2);
						if ( destination2.EndsWith("\\") )
						{
							destination2 = destination2.Remove(destination2.Length - 1, 1);
						}
					}
				}
			}
			else
			{
				string parentDest = GetEntryParent(destination);
				if ( parentDest.StartsWith("\\") )
				{
					parentDest = parentDest.Remove(0, 1);
				}
				if ( parentDest.EndsWith("\\") )
				{
					parentDest = parentDest.Remove(parentDest.Length - 1, 1);
				}
				// A file can move only into an existing folder, or into the root.
				if ( parentDest != "" )
				{
					if ( _GetZipFileEntry(parentDest) == null )
					{
						throw new DirectoryNotFoundException(parentDest);
					}
				}
				entry.Rename(destination2);
			}

			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion
		#region Update
		/// <summary>
		/// Updates an archive.
		/// </summary>
		public void Update()
		{
			foreach ( ZipFileEntry entry in m_zipEntries )
			{
				if ( entry.bDirty )
				{
					m_bDirty = true;
					break;
				}
			}

			if ( ! m_bDirty )
			{
				return;
			}			

			if (m_updating != null)
				m_updating(this, new EventArgs());
			// Re-sorting puts entries in local-header order. Each kept old entry can then slide
			// down by removedBytes without overwriting data that has not been copied yet.
			m_zipEntries.Sort(new ZipFileEntryLocalHeaderComparer());

			#region Read
			EndDirectoryHeader ecdr = new EndDirectoryHeader();
			ZipArchiveError err;

			if ( (err = _ReadEndCentralDir(ecdr)) != ZipArchiveError.OK )
			{
				throw new IOException(err.ToString());
			}
			ecdr.m_comment = m_Comment;
			#endregion 

			// removedBytes is space freed so far by removed entries or shrunk headers. addedBytes
			// is how far the file tail was pushed forward to make room for a grown header. Later
			// old offsets are adjusted by both.
			int removedBytes = 0;
			int addedBytes = 0;

			#region Updates Local Files Part
			m_parentStream.Seek(0, SeekOrigin.Begin);

			for ( int i = 0; i < m_zipEntries.Count; i++ )
			{
				ZipFileEntry ze = (ZipFileEntry)m_zipEntries[i];
				// New entries have no bytes in the file yet. Their header, temp data and optional
				// descriptor are written at the current position, and removed new entries are just
				// dropped from the list.
				if ( ze.m_new )
				{
					if ( ze.IsRemoved() )
					{
						m_zipEntries.RemoveAt(i);
						i--;
					}
					else
					{
						_WriteLocalHeader(ze);
						_CopyBlock(ze);
						if ( (ze.m_flags & ZipFileFlags.ZipEntry_Extended) != 0 )
						{
							_WriteExtendedHeader(ze);
						}
					}
				}
				else
				{
					// A grown header earlier in the walk moved this entry forward by addedBytes,
					// so its stored offset must be raised before its header is read.
					ze.m_offsetToLocalHeader += addedBytes;

					m_parentStream.Seek(ze.m_offsetToLocalHeader, SeekOrigin.Begin);
					LocalFileHeader lfh = new LocalFileHeader();
					if  ( lfh.Read(m_parentStream) != 30 )
					{
						throw new IOException(ZipArchiveError.Read.ToString());
					}
					m_parentStream.Seek(ze.m_offsetToLocalHeader, SeekOrigin.Begin);
					// An extended entry's data is followed by its 16-byte data descriptor, which
					// belongs to the entry's block. The sizes come from the central directory,
					// as the local header of an extended entry may hold zeros.
					int descriptor = ((ze.m_flags & ZipFileFlags.ZipEntry_Extended) != 0) ? 16 : 0;
					if ( ze.IsRemoved() )
					{
						// The position is stepped back by the space freed so far before this
						// entry's own size is added to removedBytes.
						m_parentStream.Seek((-removedBytes), SeekOrigin.Current);
						removedBytes +=
							(int)(30 + lfh.m_nameLength + lfh.m_extraLength + ze.m_compSize) + descriptor;
						m_zipEntries.RemoveAt(i);
						i--;
					}
					else
					{
						int from = ze.m_offsetToLocalHeader;
						int count = (int)(30 + lfh.m_nameLength + lfh.m_extraLength + ze.m_compSize) + descriptor;
						ze.m_offsetToLocalHeader -= removedBytes;
						m_parentStream.Seek(ze.m_offsetToLocalHeader, SeekOrigin.Begin);
						if ( ze.bDirty )
						{
							int size = _GetEntryHeaderSize(ze);
							int minSize = 30 + lfh.m_nameLength + lfh.m_extraLength;
							// If the rewritten header is longer than the space freed before it,
							// the rest of the file is shifted forward by the difference. For
							// example, a header grown from 40 to 52 bytes with 0 bytes freed
							// shifts the tail by 12 and adds 12 to addedBytes. Otherwise the
							// surplus is counted as freed.
							if ( removedBytes < size )
							{
								int pos = (int)m_parentStream.Position;

								if ( size > minSize )
								{								
									_CopyBlock(from + minSize, from + size);
									m_parentStream.Seek(pos, SeekOrigin.Begin);
									addedBytes += (size - minSize);
								}
								else
								{								
									removedBytes += (minSize - size);
									size = minSize;
								}
							}
							else
							{
								size = minSize;
							}
							from += size;
							count = (int)ze.m_compSize + descriptor;
							// The local header is rewritten from the entry, and only the
							// compressed data and the descriptor are then copied down behind it.
							_WriteLocalHeader(ze);
						}
						int to = (int)m_parentStream.Position;
						err = _CopyBlock(from, to, count);
						if ( err != ZipArchiveError.OK )
						{
							throw new IOException(err.ToString());
						}
					}
				}
			}
			#endregion

			#region Update Central Part
			// The central directory is rebuilt from the list and placed straight after the last
			// local block. Anything left past the end record is cut off by SetLength.
			int offsetToCentralStart = (int)m_parentStream.Position;
			foreach ( ZipFileEntry entry in m_zipEntries )
			{
				_WriteZipFileEntry(entry);
			}
			#endregion

			#region Update End Header
			int centralSize = (int)(m_parentStream.Position - offsetToCentralStart);
			// The entry counts are ushort fields, so more than 65535 entries wrap.
			ecdr.m_numEntries = (ushort)m_zipEntries.Count;
			ecdr.m_totalNumEntries = (ushort)m_zipEntries.Count;
			ecdr.m_size = centralSize;
			ecdr.m_offsetToStart = offsetToCentralStart;
			ecdr.m_offset = (int)m_parentStream.Position;
			#endregion

			_WriteEndCentralDir(ecdr);
			m_parentStream.SetLength(m_parentStream.Position);
			m_bDirty = false;
			if (m_updated != null)
				m_updated(this, new EventArgs());
		}
		#endregion
		#region Extract
		private void _Extract(string sourcePath, string destPath, string password, ProgressDelegate progress) 
		{
			string outDir = _GetExtractPath(destPath, GetEntryParent(sourcePath));
			string outFile = _GetExtractPath(destPath, sourcePath);
			ZipStream unpackFile = OpenFile(sourcePath, ZipFileMode.Extract, password);
			System.IO.Directory.CreateDirectory(outDir);
			FileStream fOut = new FileStream(outFile, FileMode.Create, FileAccess.Write);
			
			int crc;
			// Both streams are closed even when reading or writing fails.
			try
			{
				int fOutSize = (int)unpackFile.Length;
				int count;
				do
				{
					// A read shorter than a block ends the loop. Progress is reported as a percentage
					// of the unpacked length, or 100 for an empty entry.
					count = unpackFile.Read(BLOCK, 0, BLOCK_SIZE);
					fOut.Write(BLOCK, 0, count);
					if ( progress != null )
					{
						progress(this, sourcePath, (fOutSize > 0) ? (int)(unpackFile.Position * 100 / fOutSize) : 100);
					}
				} while ( count >= BLOCK_SIZE );
				
				crc = unpackFile.Crc;
			}
			finally
			{
				unpackFile.Close();
				fOut.Close();
			}

			// The CRC is compared only after both streams are closed, so a mismatch still leaves
			// the written file on disk.
			if ( crc != GetCrc(sourcePath) )
			{
				throw new ArchiveCorruptedException("Invalid CRC.");
			}
		}
		private void _ExtractEnumeration(string sourcePath, string destPath, string password, ProgressDelegate progress) 
		{
			string[] directories = GetDirectories(sourcePath);
			foreach ( string dir in directories )
			{
				System.IO.Directory.CreateDirectory(_GetExtractPath(destPath, dir));
				_ExtractEnumeration(dir, destPath, password, progress);
			}
			string[] files = GetFiles(sourcePath);
			foreach ( string file in files )
			{
				_Extract(file, destPath, password, progress);
			}
		}
		/// <summary>
		/// The resolved path must stay under destPath. A trailing backslash is added to both sides
		/// so that "C:\out" does not accept "C:\outside\x". Case is ignored, as with Windows paths.
		/// Mono's GetFullPath and CreateDirectory keep a '\' as part of a name, so the paths are
		/// compared with '\' only and returned with the system's separator.
		/// </summary>
		private string _GetExtractPath(string destPath, string entryPath)
		{
			string path = destPath + "\\" + entryPath;
			string root = System.IO.Path.GetFullPath((destPath + "\\").Replace('\\', '/')).Replace('/', '\\');
			if ( ! root.EndsWith("\\") )
			{
				root += "\\";
			}
			string full = System.IO.Path.GetFullPath(path.Replace('\\', '/')).Replace('/', '\\');
			if ( ! full.EndsWith("\\") )
			{
				full += "\\";
			}
			if ( ! full.StartsWith(root, StringComparison.OrdinalIgnoreCase) )
			{
				throw new ArgumentException("Invalid path: " + entryPath);
			}
			return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
		}
		/// <summary>
		/// Extracts files and directories from current archive to specified directory using the specified password.
		/// </summary>
		/// <param name="sourcePath">Path in the current archive.</param>
		/// <param name="destPath">Path in the file system.</param>
		/// <param name="progress">User defined function called during extration.</param>
		public void Extract (string sourcePath, string destPath, ProgressDelegate progress)
		{
			Extract(sourcePath, destPath, "", progress);
		}
		/// <summary>
		/// Extracts files and directories from current archive to specified directory.
		/// </summary>
		/// <param name="sourcePath">Path in the current archive.</param>
		/// <param name="destPath">Path in the file system.</param>
		/// <param name="password">Password for accessing coded files.</param>
		/// <param name="progress">User defined function called during extration.</param>
		public void Extract (string sourcePath, string destPath, string password, ProgressDelegate progress)
		{
			sourcePath = _ParsePath(sourcePath);
			bool bDir = false;
			if ( sourcePath == "\\" )
			{
				bDir = true;
			}
			else
			{
				ZipFileAttributes attr = GetAttributes(sourcePath);
				bDir = ! ((attr.Attributes & FileAttributes.Directory) == 0);
			}
			if ( ! bDir )
			{
				_Extract(sourcePath, destPath, password, progress);
			}
			else
			{
				_ExtractEnumeration(sourcePath, destPath, password, progress);
			}

			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion
		#region Add
		private void _Add(string sourcePath, string destPath, string password, bool replace, ProgressDelegate progress) 
		{
			CreateDirectory(destPath);
			FileStream fIn = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);

			string destFile = _ParsePath(destPath + "\\" + System.IO.Path.GetFileName(sourcePath));
			// Files are added at compression level 6.
			ZipStream packFile;
			try
			{
				packFile = OpenFile(destFile, (replace) ? ZipFileMode.AddReplace : ZipFileMode.Add, password, 6);
			}
			catch
			{
				fIn.Close();
				throw;
			}
			
			int fInSize = (int)fIn.Length;
			int count;
			do
			{
				count = fIn.Read(BLOCK, 0, BLOCK_SIZE);
				packFile.Write(BLOCK, 0, count);
				if ( progress != null )
				{
					progress(this, destFile, (fInSize > 0) ? (int)(fIn.Position * 100 / fInSize) : 100);
				}
			} while ( count >= BLOCK_SIZE );
			
			fIn.Close();
			packFile.Close();
		}
		private void _AddEnumeration(string sourcePath, string destPath, string password, bool replace, ProgressDelegate progress) 
		{
			CreateDirectory(destPath);
			string[] directories = System.IO.Directory.GetDirectories(sourcePath);
			foreach ( string dir in directories )
			{
				_AddEnumeration(dir, destPath + "\\" + GetEntryName(dir), 
					password, replace, progress);
			}
			string[] files = System.IO.Directory.GetFiles(sourcePath);
			foreach ( string file in files )
			{
				_Add(file, destPath, password, replace, progress);
			}
		}
		/// <summary>
		/// Adds file or directory to specified path in archive using the specified password and mode.
		/// </summary>
		/// <param name="sourcePath">Path in the file system.</param>
		/// <param name="destPath">Path in the current archive.</param>
		/// <param name="replace">Overwrite current versions.</param>
		/// <param name="progress">User defined function called during add to archive.</param>
		public void Add (string sourcePath, string destPath, bool replace, ProgressDelegate progress) 
		{
			Add(sourcePath, destPath, "", replace, progress);
		}
		/// <summary>
		/// Adds file or directory to specified path in archive using the specified password and mode.
		/// </summary>
		/// <param name="sourcePath">Path in the file system.</param>
		/// <param name="destPath">Path in the current archive.</param>
		/// <param name="password">Password for accessing coded files.</param>
		/// <param name="replace">Overwrite current versions.</param>
		/// <param name="progress">User defined function called during add to archive.</param>
		public void Add (string sourcePath, string destPath, string password, bool replace, ProgressDelegate progress) 
		{
			// Auto-update is suspended so each added file does not trigger a rewrite of the
			// archive. A single Update runs at the end.
			bool bTmpUpdate = m_autoUpdate;
			m_autoUpdate = false;

			destPath = _ParsePath(destPath);
			if ( sourcePath != "\\" && sourcePath.EndsWith("\\") )
			{
				sourcePath = sourcePath.Remove(sourcePath.Length - 1, 1);
			}

			bool bDir = System.IO.Directory.Exists(sourcePath);
			// AutoUpdate is restored even when adding fails.
			try
			{
				if ( ! bDir )
				{
					_Add(sourcePath, destPath, password, replace, progress);
				}
				else
				{
					_AddEnumeration(sourcePath, destPath, password, replace, progress);
				}
			}
			finally
			{
				m_autoUpdate = bTmpUpdate;
			}
			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion
		#endregion
		#region Public Properties
		/// <summary>
		/// Sets or gets whether all the changes are updated.
		/// </summary>
		/// <seealso cref="Update"/>
		public bool AutoUpdate 
		{
			set
			{
				if ( m_autoUpdate != value )
				{
					m_autoUpdate = value;
				}
			}
			get{return m_autoUpdate;}
		}
		/// <summary>
		/// Sets or gets archive's comment. The maximum length of archive comment can't exceede 65535 chars.
		/// </summary>
		public string Comment
		{
			set
			{
				if ( m_Comment != value )
				{
					m_Comment = value;
					// A changed comment marks the archive dirty even when no entry changed, so
					// Update rewrites the end record.
					m_bDirty = true;
				}
			}
			get{return m_Comment;}
		}
		/// <summary>
		/// Sets or gets path there are to be created the temporaly files.
		/// <seealso cref="CleanTemp"/>
		/// </summary>
		public string Temp
		{
			set{m_Temp = value;}
			get{return m_Temp;}
		}
		/// <summary>
		/// Sets or gets current archive's name.
		/// </summary>
		public string Name
		{
			set{m_Name = value;}
			get{return m_Name;}
		}
		#endregion
		#region Private Methods
		#region ZipArchive Private Methods
		/// <summary>
		/// Copies forward, front to back, block by block. This is only used when the target is at
		/// or before the source, so an overlap never overwrites bytes before they are read. When
		/// from equals to, nothing is copied and the stream is just moved past the data.
		/// </summary>
		private ZipArchiveError _CopyBlock(int from, int to, int count)
		{
			#region Check for errors
			if ( to > from )
			{
				return ZipArchiveError.Corrupt;
				
			}
			#endregion

			if ( from == to )
			{
				m_parentStream.Seek(to + count, SeekOrigin.Begin);
				return ZipArchiveError.OK;
			}

			do
			{
				int size = BLOCK_SIZE;
				if ( count < BLOCK_SIZE )
				{
					size = count;
				}

				m_parentStream.Seek(from, SeekOrigin.Begin);
				m_parentStream.Read(BLOCK, 0, size);
				m_parentStream.Seek(to, SeekOrigin.Begin);
				m_parentStream.Write(BLOCK, 0, size);

				from += size;
				to += size;
				count -= size;
			} while ( count > 0 );

			return ZipArchiveError.OK;
		}
		/// <summary>
		/// Moves everything from `from` to the end of the file up to `to`. It copies from the back
		/// so the overlapping tail is read before it is overwritten. The file is lengthened first;
		/// for example, from=100, to=112 in a 40000-byte file moves 39900 bytes in blocks of 16384
		/// starting at the end.
		/// </summary>
		private ZipArchiveError _CopyBlock(int from, int to)
		{
			#region Check for errors
			if ( to < from )
			{
				return ZipArchiveError.Corrupt;
			}
			if ( from == to )
			{
				return ZipArchiveError.OK;
			}
			#endregion

			int count = (int)(m_parentStream.Length - from);
			if ( m_parentStream.Length < to + count )
			{
				m_parentStream.SetLength(to + count);
			}

			from += count;
			to += count;

			do
			{
				int size = BLOCK_SIZE;
				if ( count < BLOCK_SIZE )
				{
					size = count;
				}

				m_parentStream.Seek(from - size, SeekOrigin.Begin);
				m_parentStream.Read(BLOCK, 0, size);
				m_parentStream.Seek(to - size, SeekOrigin.Begin);
				m_parentStream.Write(BLOCK, 0, size);

				from -= size;
				to -= size;
				count -= size;
			} while ( count > 0 );

			return ZipArchiveError.OK;
		}
		private ZipArchiveError _CopyBlock(ZipFileEntry entry)
		{
			#region Check for errors
			if( entry.m_tempFile == "" || entry.m_tempFile == null )
			{
				return ZipArchiveError.OK;
			}
			#endregion

			FileStream fTemp = new FileStream(entry.m_tempFile, FileMode.Open, FileAccess.Read, FileShare.None);
			int count = BLOCK_SIZE;
			// A read shorter than BLOCK_SIZE marks the end of the temp file. The temp file is
			// deleted right after its bytes are copied.
			while ( count == BLOCK_SIZE )
			{
				count = fTemp.Read(BLOCK, 0, BLOCK_SIZE);
				m_parentStream.Write(BLOCK, 0, count);
			}
			fTemp.Close();
			File.Delete(entry.m_tempFile);
			return ZipArchiveError.OK;
		}
		private ZipArchiveError _GetZipFileList(EndDirectoryHeader ecdir)
		{
			// Only single-disk archives are read; any disk number other than zero is rejected.
			if ( ecdir.m_centralDirectoryStartDiskNumber != 0 ||
				ecdir.m_diskNumber != 0 )
			{
				return ZipArchiveError.NoMultiPart;
			}

			int num, pos;
			num = ecdir.m_numEntries;
			#region Check for errors
			// The central directory really starts at its size before the end record. When that is
			// past the stored offset, for example because data was prepended to the archive, the
			// computed start is used. A smaller value means the record is inconsistent.
			pos = ecdir.m_offset - ecdir.m_size;

			if ( pos >= ecdir.m_offsetToStart )
			{
				ecdir.m_offsetToStart = pos;
			}
			else
			{
				return ZipArchiveError.Corrupt;
			}
			#endregion

			m_parentStream.Seek(ecdir.m_offsetToStart, SeekOrigin.Begin);

			for ( int i = 0; i < num; i++ )
			{
				CentralDirectoryHeader cd_header = new CentralDirectoryHeader();
				ZipFileEntry zfe = new ZipFileEntry();
				zfe.Update += new EventHandler(_OnEntryUpdate);

				ZipArchiveError err = _ReadZipFileEntry(i, cd_header, zfe);
				if ( err != ZipArchiveError.OK )
				{
					return err;
				}
				m_zipEntries.Add(zfe);
			}
			return ZipArchiveError.OK;
		}
		private ZipArchiveError _ReadZipFileEntry(int index, CentralDirectoryHeader cdir, ZipFileEntry entry)
		{		
			bool bDir;
			int offsetCdir = (int)m_parentStream.Position;
			
			ZipArchiveError err = _ReadCentralDirEntry(cdir);
			if ( err != ZipArchiveError.OK )
			{
				return err;
			}

			entry.m_offsetToCentralDir = offsetCdir;
			
			entry.m_offsetToLocalHeader = cdir.m_offsetToLocalHeader;
			entry.m_modDate = _MSDosTimeToDatetime(cdir.m_modDate);
			entry.m_size = cdir.m_size;
			entry.m_compSize = cdir.m_compSize;
			entry.m_crc = cdir.m_crc32;
			entry.m_flags = 0x0;

			// 0x10 in the external attributes is the DOS directory attribute, and it is the only
			// source of the directory flag.
			bDir = ((cdir.m_externalAttr & 0x10) == 0x10);
			if ( bDir )
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Directory;
			}
			// General-purpose bit 0 means encrypted and bit 3 means sizes and CRC follow the data,
			// as in the ZIP format. Method 8 is deflate, and any other method is treated as
			// stored.
			if ( (cdir.m_flags & 1) != 0 )
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Encrypted;
			}
			if ( (cdir.m_flags & 8) != 0 )
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Extended;
			}
			if ( cdir.m_compMethod == 8 )
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Deflated;
			}
			else
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Stored;
			}

			if ( cdir.m_nameLength > 0 )
			{
				byte[] tmpByte = new byte[cdir.m_nameLength];
				if ( m_parentStream.Read(tmpByte, 0, cdir.m_nameLength) != cdir.m_nameLength )
				{
					tmpByte = null;
					return ZipArchiveError.Read;
				}
				entry.m_fileName = new System.Text.ASCIIEncoding().GetString(tmpByte, 0, cdir.m_nameLength);
				// Names are kept with backslashes and without a leading slash, and directories
				// without a trailing one. Lookups and the path helpers depend on this form.
				entry.m_fileName = entry.m_fileName.Replace("/", "\\");
				if ( entry.m_fileName.StartsWith("\\") )
				{
					entry.m_fileName = entry.m_fileName.Remove(0, 1);
				}

				if ( bDir && entry.m_fileName.EndsWith("\\") )
				{
					entry.m_fileName = entry.m_fileName.Remove(entry.m_fileName.Length - 1, 1);
				}
				entry.m_level = _PathToLevel(entry.m_fileName);
			}
			else
			{
				// An entry with an empty name gets a generated name so it can still be addressed.
				entry.m_fileName = string.Format("Stdin{0}", index);
				entry.m_level = 0;
			}

			int tmpLen = (int)(cdir.m_extraLength + cdir.m_commentLength);
			#region Check for errors
			// Name, extra and comment together must fit in 65535 bytes, or the entry is treated as
			// corrupt.
			if ( tmpLen + cdir.m_nameLength > ushort.MaxValue )
			{
				return ZipArchiveError.Corrupt;
			}
			#endregion

			if ( cdir.m_extraLength > 0  )
			{
				entry.m_extraBytes = new byte[cdir.m_extraLength];
				if ( m_parentStream.Read(entry.m_extraBytes, 0, cdir.m_extraLength) != cdir.m_extraLength )
				{
					entry.m_extraBytes = null;
					return ZipArchiveError.Read;
				}
			}

			if ( cdir.m_commentLength > 0 )
			{
				byte[] tmpByte = new byte[cdir.m_commentLength];
				if ( m_parentStream.Read(tmpByte, 0, cdir.m_commentLength) != cdir.m_commentLength )
				{
					entry.m_comment = "";
					return ZipArchiveError.Read;
				}
				entry.m_comment = new System.Text.ASCIIEncoding().GetString(tmpByte, 0, cdir.m_commentLength);
			}
	
			return ZipArchiveError.OK;
		}
		private ZipArchiveError _WriteZipFileEntry(ZipFileEntry entry)
		{
			CentralDirectoryHeader cdir = new CentralDirectoryHeader();

			cdir.m_offsetToLocalHeader = entry.m_offsetToLocalHeader;
			cdir.m_modDate = _DatetimeToMSDosTime(entry.m_modDate);
			cdir.m_size = entry.m_size;
			cdir.m_compSize = entry.m_compSize;
			cdir.m_crc32 = entry.m_crc;
			cdir.m_flags = 0;
			cdir.m_externalAttr = 0;
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Directory) != 0 )
			{
				cdir.m_externalAttr |= 0x10;
			}
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Encrypted) != 0 )
			{
				cdir.m_flags |= 1;
			}
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Extended) != 0 )
			{
				cdir.m_flags |= 8;
			}
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Deflated) != 0 )
			{
				cdir.m_compMethod = 8;
			}
			else
			{
				cdir.m_compMethod = 0;
			}
			if ( entry.m_fileName == null ) 
			{
				cdir.m_nameLength = 0;
			}
			else 
			{
				cdir.m_nameLength = (ushort)entry.m_fileName.Length;
			}
			if ( entry.m_extraBytes == null ) 
			{
				cdir.m_extraLength = 0;
			}
			else 
			{
				cdir.m_extraLength = (ushort)entry.m_extraBytes.Length;
			}
			if ( entry.m_comment == null ) 
			{
				cdir.m_commentLength = 0;
			}
			else 
			{
				cdir.m_commentLength = (ushort)entry.m_comment.Length;
			}
			// Records where the central record now lives. This also clears m_new, the temp file
			// and the dirty flag, so the entry counts as an existing one on the next Update.
			entry.m_offsetToCentralDir = (int)m_parentStream.Position;
			cdir.Write(m_parentStream);

			if ( cdir.m_nameLength > 0 )
			{
				byte[] tmp = new System.Text.ASCIIEncoding().GetBytes(entry.m_fileName);
				m_parentStream.Write(tmp, 0, tmp.Length);				
			}
			if ( cdir.m_extraLength > 0 )
			{
				m_parentStream.Write(entry.m_extraBytes, 0, entry.m_extraBytes.Length);
			}
			if ( cdir.m_commentLength > 0 )
			{
				byte[] temp = new System.Text.ASCIIEncoding().GetBytes(entry.m_comment);
				m_parentStream.Write(temp, 0, temp.Length);
			}

			entry.m_new = false;
			entry.m_tempFile = "";
			entry.bDirty = false;
			return ZipArchiveError.OK;
		}
		private ZipFileEntry _CreateZipFileEntry(string name, bool bDir)
		{
			#region Parse file name
			if ( name.StartsWith("\\") )
			{
				name = name.Remove(0, 1);
			}
			if ( name.EndsWith("\\") )
			{
				name = name.Remove(name.Length - 1, 1);
			}
			#endregion

			ZipFileEntry entry = new ZipFileEntry();
			entry.Update += new EventHandler(_OnEntryUpdate);
			entry.m_fileName = name;
			entry.bDirty = true;
			entry.m_new = true;
			if ( bDir )
			{
				entry.m_flags |= ZipFileFlags.ZipEntry_Directory;
			}

			return entry;
		}
		private ZipFileEntry _GetZipFileEntry(string filename)
		{
			#region Parse file name
			if ( filename.StartsWith("\\") )
			{
				filename = filename.Remove(0, 1);
			}
			if ( filename.EndsWith("\\") )
			{
				filename = filename.Remove(filename.Length - 1, 1);
			}
			if ( ! m_caseSensitive )
			{
				filename = filename.ToLower();
			}
			#endregion

			foreach ( ZipFileEntry entry in m_zipEntries )
			{
				if ( entry.GetName(m_caseSensitive) == filename && ! entry.IsRemoved() )
				{
					return entry;
				}
			}
			return null;
		}
		private ZipArchiveError _ReadCentralDirEntry(CentralDirectoryHeader cdir)
		{
			if ( cdir.Read(m_parentStream) != 46 )
			{
				return ZipArchiveError.Read;
			}

			#region Check for errors
			// 0x02014b50 is the ZIP central directory file header signature.
			if ( cdir.m_sig != 0x02014b50 )
			{
				return ZipArchiveError.InvalidSignature;
			}
			#endregion

			return ZipArchiveError.OK;
		}
		private ZipArchiveError _ReadEndCentralDir(EndDirectoryHeader rec)
		{
			
			#region Searching end descriptor signature
			byte[]	tmpByte = new byte[4];
			int pos = 0;
			#endregion

			// The end record is 22 bytes without its comment, so the last place it can start is
			// Length minus 22. For a 1000-byte file the first probe is at 978.
			int offset = (int)m_parentStream.Length - 18 - 4; //size of eof header w/o comment - 4 uint value

			#region Check for errors
			if ( offset < 0 ) 
			{
				return ZipArchiveError.NotFound;
			}
			#endregion

			// The scan goes back at most 0xFFFF bytes, the longest archive comment. A file under
			// 22 bytes gives NotFound.
			int max = (offset > 0x0000FFFF) ? 0x0000FFFF : offset; //max comment size

			for ( int i = 0; i <= max ; i++ ) 
			{
				pos = (int)m_parentStream.Seek(offset - i, SeekOrigin.Begin);
				long read = m_parentStream.Read(tmpByte, 0, 4);

				#region Check for errors
				if ( read != 4 ) 
				{
					return ZipArchiveError.Read;
				}
				#endregion

				int tmp = (tmpByte[3] << 24) | (tmpByte[2] << 16) | (tmpByte[1] << 8) | tmpByte[0];
				
				// 0x06054b50 is the end-of-central-directory signature. rec.m_offset keeps where
				// the record was found so Update and the constructor can write it back there.
				if ( tmp == 0x06054b50 ) 
				{
					if ( rec.Read(m_parentStream) != 18 ) 
					{
						return ZipArchiveError.Read;
					}
					rec.m_offset = pos;
					return ZipArchiveError.OK;
				}
			} //end for
			return ZipArchiveError.NotFound;
		}
		private ZipArchiveError _WriteEndCentralDir(EndDirectoryHeader rec)
		{
			m_parentStream.Seek(rec.m_offset, SeekOrigin.Begin);
			rec.Write(m_parentStream);

			return ZipArchiveError.OK;
		}
		private ZipArchiveError _WriteLocalHeader(ZipFileEntry entry)
		{
			entry.m_offsetToLocalHeader = (int)m_parentStream.Position;

			LocalFileHeader lh = new LocalFileHeader();
			lh.m_modDate = _DatetimeToMSDosTime(entry.m_modDate);
			lh.m_size = entry.m_size;
			lh.m_compSize = entry.m_compSize;
			lh.m_crc32 = entry.m_crc;
			lh.m_flags = 0;
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Encrypted) != 0 )
			{
				lh.m_flags |= 1;
			}
			if ( (entry.m_flags & ZipFileFlags.ZipEntry_Deflated) != 0 )
			{
				lh.m_compMethod = 8;
			}
			else
			{
				lh.m_compMethod = 0;
			}
			if ( entry.m_fileName == null ) 
			{
				lh.m_nameLength = 0;
			}
			else 
			{
				lh.m_nameLength = (ushort)entry.m_fileName.Length;
			}
			if ( entry.m_extraBytes == null ) 
			{
				lh.m_extraLength = 0;
			}
			else 
			{
				lh.m_extraLength = (ushort)entry.m_extraBytes.Length;
			}
			lh.Write(m_parentStream);

			if ( lh.m_nameLength > 0 )
			{
				byte[] tmp = new System.Text.ASCIIEncoding().GetBytes(entry.m_fileName);
				m_parentStream.Write(tmp, 0, tmp.Length);				
			}
			if ( lh.m_extraLength > 0 )
			{
				m_parentStream.Write(entry.m_extraBytes, 0, entry.m_extraBytes.Length);
			}

			return ZipArchiveError.OK;
		}
		private ZipArchiveError _WriteExtendedHeader(ZipFileEntry entry)
		{
			ExtendedFileHeader ext = new ExtendedFileHeader();

			ext.m_crc32 = entry.m_crc;
			ext.m_size = entry.m_size;
			ext.m_compSize = entry.m_compSize;

			ext.Write(m_parentStream);

			return ZipArchiveError.OK;
		}
		/// <summary>
		/// Local header size is the 30 fixed bytes plus name and extra field, as written by
		/// _WriteLocalHeader.
		/// </summary>
		private int _GetEntryHeaderSize(ZipFileEntry entry)
		{
			int size = 30;
			if ( entry.m_fileName != null )
			{
				size += entry.m_fileName.Length;
			}
			if ( entry.m_extraBytes != null )
			{
				size += entry.m_extraBytes.Length;
			}
			return size;
		}
		private byte _PathToLevel(string path)
		{
			byte slashCount = 0;
			int index = 0;

			while ( (index = path.IndexOf('\\', index + 1)) >= 0 )
			{
				if ( index != path.Length - 1 )
				{
					slashCount++;
				}
			}	
			return slashCount;
		}
		private string[] _GetEntries(string path, string searchPattern, bool bIncludeDirs, bool bIncludeFiles)
		{
			#region Check for errors and parse arguments
			ZipFileEntry ze = null;
			if ( path == null || path == "" )
			{
				path = "\\";
			}
			if ( searchPattern == null )
			{
				searchPattern = "*";
			}

			if ( path != "\\" && path.EndsWith("\\") )
			{
				path = path.Remove(path.Length - 1, 1);
			}
			if ( path != "\\" && path.StartsWith("\\") )
			{
				path = path.Remove(0, 1);
			}

			// The root needs no entry. Any other folder must exist as an entry, or
			// DirectoryNotFoundException is thrown.
			if ( path != "\\" && _GetZipFileEntry(path) == null )
			{
				throw new DirectoryNotFoundException(path);
			}
			#endregion
						
			if ( ! m_caseSensitive )
			{
				path = path.ToLower();
				searchPattern = searchPattern.ToLower();
			}

			ArrayList strAlEntries = new ArrayList();
			for ( int i = 0; i < m_zipEntries.Count; i++ )
			{
				ze = (ZipFileEntry)m_zipEntries[i];
				string name = ze.GetName(m_caseSensitive);
				
				#region Check for directories and files
				if ( ! bIncludeDirs && ze.IsDirectory() )
				{
					continue;
				}
				if ( ! bIncludeFiles && ! ze.IsDirectory() )
				{
					continue;
				}
				#endregion

				// An entry is listed only if its parent, with the trailing backslash removed,
				// equals the requested path, so the listing is one level deep.
				string zeParentPath = GetEntryParent(name);
				if ( zeParentPath != "\\" && zeParentPath.EndsWith("\\") )
				{
					zeParentPath = zeParentPath.Remove(zeParentPath.Length - 1, 1);
				}
				if ( ! ze.IsRemoved() && zeParentPath == path && _Filter(GetEntryName(name), searchPattern) )
				{
					strAlEntries.Add(ze.GetName(true));
				}
			}

			return (string[])strAlEntries.ToArray(typeof(string));
		}
		/// <summary>
		/// DOS date and time bits, from high to low, are: year since 1980 (7 bits), month (4), day
		/// (5), hour (5), minute (6) and seconds/2 (5). Zero maps to DateTime's default value.
		/// </summary>
		private DateTime _MSDosTimeToDatetime(uint dosDateTime)
		{
			if ( dosDateTime == 0 )
			{
				return new DateTime();
			}

			return new DateTime(
				((int)dosDateTime >> 25 & 0x7f) + 1980,
				((int)dosDateTime >> 21 & 0x0f),
				((int)dosDateTime >> 16 & 0x1f),
				((int)dosDateTime >> 11 & 0x1f),
				((int)dosDateTime >> 5 & 0x3f),
				(((int)dosDateTime & 0x1f) * 2)
				);
		}
		/// <summary>
		/// Seconds are stored halved, so odd seconds are lost. For example, 10:30:21 round-trips as
		/// 10:30:20. Years before 1980 give a negative year field.
		/// </summary>
		private uint _DatetimeToMSDosTime (System.DateTime datetime)  
		{
			int res;
			res = (datetime.Year - 1980) << 25;
			res |= (datetime.Month & 0x0f) << 21;
			res |= (datetime.Day & 0x1f) << 16;
			res |= (datetime.Hour & 0x1f) << 11;
			res |= (datetime.Minute & 0x3f) << 5;
			res |= ((datetime.Second / 2) & 0x1f);

			return (uint)res;
		}
		/// <summary>
		/// Picks one more than the highest number among existing _rzl*.tmp files. For example, with
		/// _rzl3 and _rzl7 present it returns _rzl8. Names whose number part does not parse are
		/// ignored.
		/// </summary>
		private string _GetTempFileName () 
		{
			int num = 0;
			string[] names = System.IO.Directory.GetFiles(m_Temp, "_rzl*.tmp");

			foreach ( string name in names )
			{
				string tmpName = System.IO.Path.GetFileNameWithoutExtension(name).Replace("_rzl", "");
				try{
					int tmpInt = System.Convert.ToInt32(tmpName);
					num = (tmpInt > num) ? tmpInt : num;
				}
				catch{
				}
			}
			num++;
			string tempName = m_Temp + "_rzl" + num.ToString() + ".tmp";
			m_tempFiles.Add(tempName);
			return tempName;
		}
		/// <summary>
		/// '*' tries every remaining position of the name and succeeds if it ends the pattern. '?'
		/// consumes exactly one character. After a mismatch, when inside a '*' match, the call
		/// returns to the star one character further on.
		/// </summary>
		private bool _FilterRecursive (string name, int name_pos, string filter, int filter_pos, bool wildcard) 
		{
			while ( true )
			{
				char filterChar = (filter_pos == filter.Length) ? '\0' : filter[filter_pos++];

				switch ( filterChar )
				{
					case '*':
						if ( filter_pos == filter.Length )
						{
							return true;
						}
						for ( ; name_pos < name.Length; name_pos++)
						{
							if ( _FilterRecursive(name, name_pos, filter, filter_pos, true) )
							{
								return true;
							}
						}
						return false;
					case '?':
						if ( name_pos == name.Length )
						{
							return false;
						}
						name_pos++;
						continue;
				}
				if ( name_pos == name.Length )
				{
					if ( filterChar == '\0' )
					{
						return true;
					}
					return false;
				}

				char nameChar = name[name_pos++];
				if ( nameChar != filterChar )
				{
					break;
				}
			}
			if ( ! wildcard )
			{
				return false;
			}
			if ( _FilterRecursive(name, name_pos, filter, filter_pos - 1, wildcard) )
			{
				return true;
			}
			return false;
		}
		private bool _Filter (string name, string filter) 
		{
			#region Check for extension name
			// Names without a dot get one appended, so patterns such as "*." match files that have
			// no extension.
			if ( name.IndexOf(".") < 0 )
			{
				name += ".";
			}
			#endregion

			// "*" and "*.*" match everything, including names without an extension.
			if ( filter == "*" || filter == "*.*" ) 
			{
				return true;
			}
			return _FilterRecursive(name, 0, filter, 0, false);
		}
		/// <summary>
		/// Returns the path with a leading backslash, slashes turned into backslashes and repeated
		/// backslashes collapsed. For example, "a//b" becomes "\a\b". A segment made of dots only,
		/// such as "\.\" or "\..\", throws.
		/// </summary>
		private string _ParsePath(string path)
		{
			#region Parse file name
			if ( path == null )
			{
				path = "";
			}

			if ( ! path.StartsWith("\\") )
			{
				path = "\\" + path;
			}
			path = path.Replace("/", "\\");

			char p = '\0';
			bool dot = false;

			for ( int i = 0; i < path.Length; i++ )
			{
				char c = path[i];

				if ( ! dot && p == '\\' && c == '\\' )
				{
					path = path.Remove(i, 1);
					i--;
				}
				else if ( p == '\\' && c == '.' )
				{
					dot = true;
				}
				else if ( dot && c == '\\' )
				{
					throw new ArgumentException("Invalid path: " + path);
				}
				else
				{
					dot = false;
					p = c;
				}
			}
			#endregion

			return path;
		}
		private void _OnEntryUpdate(object sender, EventArgs e)
		{
			if ( m_autoUpdate )
			{
				Update();
			}
		}
		#endregion 
		#endregion
	}
	#endregion
}
