using System;
using Renvaren.IO;

namespace ZipExample
{
	/// <summary>
	/// Adds a folder to an archive, lists the archive and extracts it:
	/// ZipExample.exe folder archive.zip outFolder [password]
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			string password = (args.Length > 3) ? args[3] : "";
			ZipArchive zip = ZipArchive.Create(args[1], true);
			// The folder is added under its own name.
			zip.Add(args[0], System.IO.Path.GetFileName(args[0].TrimEnd('/', '\\')), password, false, null);
			zip.Close();

			zip = ZipArchive.Open(args[1]);
			foreach ( string name in zip.GetAllEntries() )
			{
				ZipFileAttributes attr = zip.GetAttributes(name);
				Console.WriteLine("{0,-40} {1,8} {2,8} {3}", name, attr.Size, attr.CompressedSize, attr.Attributes);
			}
			zip.Extract("\\", args[2], password, new ProgressDelegate(Progress));
			zip.Close();
		}

		static void Progress(object sender, string fileName, int percent)
		{
			Console.WriteLine("extracting {0}: {1}%", fileName, percent);
		}
	}
}
