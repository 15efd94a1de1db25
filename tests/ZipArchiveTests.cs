/*
 * Tests the Renvaren ZipArchive against the framework's System.IO.Compression reader and writer,
 * with archives made by one side read by the other. The tests list, extract, password-protect,
 * stream, edit and rewrite entries. Each test works in its own folder from Harness.NewFolder,
 * taken once per instance, since xUnit creates one instance per test. The Renvaren archive reports
 * entry names with backslashes, while host paths use slashes. Changes reach the file on Update, on
 * Close, or after each change when AutoUpdate is set.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Renvaren.IO;
using Xunit;
using Zip = Renvaren.IO.ZipArchive;
using SysZip = System.IO.Compression.ZipArchive;

namespace Renvaren.Tests
{
	public class ZipArchiveTests
	{
		string dir = Harness.NewFolder();

		/// <summary>A folder tree with files at several depths, one of them empty.</summary>
		string MakeTree()
		{
			string root = dir + "tree/";
			// nums.txt is long repetitive text, rand.bin holds 40000 bytes from integer
			// arithmetic, and empty.txt has no bytes, so the tree mixes data shapes and depths.
			Directory.CreateDirectory(root + "sub/deep");
			File.WriteAllText(root + "top.txt", "top level");
			File.WriteAllText(root + "sub/nums.txt", string.Join(",", Enumerable.Range(0, 20000)));
			File.WriteAllBytes(root + "sub/deep/rand.bin", Enumerable.Range(0, 40000).Select(i => (byte)(i * 7919 >> 3)).ToArray());
			File.WriteAllText(root + "sub/deep/empty.txt", "");
			return root;
		}

		static byte[] ReadEntry(Zip zip, string name)
		{
			ZipStream s = zip.OpenFile(name, ZipFileMode.Extract);
			// Reads the whole entry with one Read call for its full Length.
			byte[] data = new byte[s.Length];
			s.Read(data, 0, data.Length);
			s.Close();
			return data;
		}

		static void WriteEntry(Zip zip, string name, ZipFileMode mode, string text)
		{
			ZipStream s = zip.OpenFile(name, mode);
			byte[] data = Encoding.ASCII.GetBytes(text);
			s.Write(data, 0, data.Length);
			s.Close();
		}

		[Fact]
		public void CreatedArchiveOpensInTheFrameworksReader()
		{
			string tree = MakeTree();
			Zip zip = Zip.Create(dir + "a.zip", true);
			zip.Add(tree, "tree", false, null);
			// "\\" as the target puts top.txt at the archive root, next to the "tree" folder.
			zip.Add(tree + "top.txt", "\\", false, null);
			zip.Close();

			using (SysZip other = ZipFile.OpenRead(dir + "a.zip"))
			{
				// "top level" is 9 bytes long.
				Assert.Equal(9, other.GetEntry("top.txt").Length);
				string[] files = Directory.GetFiles(tree, "*", SearchOption.AllDirectories);
				foreach (string file in files)
				{
					// The expected entry name is "tree\\" plus the file's path below the tree
					// root, with slashes turned into backslashes.
					string name = "tree\\" + file.Substring(tree.Length).Replace('/', '\\');
					using (MemoryStream m = new MemoryStream())
					{
						other.GetEntry(name).Open().CopyTo(m);
						Assert.Equal(File.ReadAllBytes(file), m.ToArray());
					}
				}
				// An empty deflated entry still holds a final deflate block, as other readers need.
				Assert.Equal(2, other.GetEntry("tree\\sub\\deep\\empty.txt").CompressedLength);
				// Entries without a dot are the folders, and each folder level has its own entry.
				Assert.Equal(new[] { "tree", "tree\\sub", "tree\\sub\\deep" }, other.Entries.Select(e => e.FullName).Where(n => !n.Contains(".")).OrderBy(n => n));
			}
		}

		[Fact]
		public void ListsAnArchiveOfAnotherWriter()
		{
			// DOS times in zip entries keep seconds in 2-second steps, so an even second count
			// comes back unchanged.
			DateTime time = new DateTime(2020, 5, 6, 7, 8, 10);
			using (SysZip other = ZipFile.Open(dir + "b.zip", System.IO.Compression.ZipArchiveMode.Create))
			{
				foreach (string name in new[] { "a.txt", "abc.dat", "ab.txt", "e", "dir/", "dir/sub.txt", "dir/x/", "dir/x/y.txt" })
				{
					ZipArchiveEntry e = other.CreateEntry(name, name == "abc.dat" ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
					e.LastWriteTime = time;
					// A directory has the DOS attribute; an entry never opened is written stored.
					if (name.EndsWith("/"))
						e.ExternalAttributes = 0x10;
					else if (name != "e")
						using (Stream s = e.Open()) s.Write(Encoding.ASCII.GetBytes("123456789"), 0, 9);
				}
			}

			Zip zip = Zip.Open(dir + "b.zip");
			// Files are listed in archive order; "\\" and "" both name the root.
			Assert.Equal(new[] { "a.txt", "abc.dat", "ab.txt", "e" }, zip.GetFiles("\\"));
			// "*." matches only names without an extension.
			Assert.Equal(new[] { "e" }, zip.GetFiles("\\", "*."));
			Assert.Equal(new[] { "a.txt", "ab.txt" }, zip.GetFiles("", "*.txt"));
			Assert.Equal(new[] { "abc.dat" }, zip.GetFiles("\\", "a?c.*"));
			Assert.Equal(new[] { "dir" }, zip.GetDirectories("\\"));
			// Folder names match regardless of case, and results carry the folder prefix with
			// backslashes.
			Assert.Equal(new[] { "dir\\sub.txt", "dir\\x" }, zip.GetFileSystemEntries("DIR"));
			Assert.Equal(new[] { "dir\\x\\y.txt" }, zip.GetFiles("dir\\x\\"));
			// The eight entries are the four files plus the four folder entries.
			Assert.Equal(8, zip.GetAllEntries().Length);
			Assert.Throws<DirectoryNotFoundException>(() => zip.GetFiles("nodir"));

			// An entry written deflated reports Compressed; "e" only reports Archive.
			Assert.Equal(FileAttributes.Compressed, zip.GetAttributes("A.TXT").Attributes);
			Assert.Equal(9u, zip.GetAttributes("abc.dat").Size);
			Assert.Equal(FileAttributes.Archive, zip.GetAttributes("e").Attributes);
			Assert.Equal(FileAttributes.Directory | FileAttributes.Archive, zip.GetAttributes("dir\\x").Attributes);
			// This is the CRC-32 of the nine bytes "123456789" written to the entry.
			Assert.Equal(unchecked((int)0xCBF43926), zip.GetCrc("dir\\x\\y.txt"));
			Assert.Equal(time, zip.GetModificationTime("abc.dat"));
			Assert.Empty(ReadEntry(zip, "e"));
			Assert.Equal("123456789", Encoding.ASCII.GetString(ReadEntry(zip, "a.txt")));
			zip.Close();

			// Written to a stream that cannot seek (a hash passes its bytes on), the sizes stand in
			// data descriptors only, and the local headers hold zeros.
			using (SysZip other = new SysZip(new CryptoStream(File.Create(dir + "s.zip"), new MD5CryptoServiceProvider(), CryptoStreamMode.Write), System.IO.Compression.ZipArchiveMode.Create))
			using (Stream s = other.CreateEntry("a.txt").Open())
				s.Write(Encoding.ASCII.GetBytes("123456789"), 0, 9);
			zip = Zip.Open(dir + "s.zip");
			Assert.Equal("123456789", Encoding.ASCII.GetString(ReadEntry(zip, "a.txt")));
			zip.Close();
		}

		[Fact]
		public void ExtractsFilesAndTreesAndChecksThem()
		{
			string tree = MakeTree();
			Zip zip = Zip.Create(dir + "c.zip", true);
			zip.Add(tree, "tree", false, null);
			// Level 0 stores the entry uncompressed, so its nine bytes appear as plain text in the
			// file, which the corruption step below relies on.
			ZipStream stored = zip.OpenFile("stored.txt", ZipFileMode.Add, 0);
			stored.Write(Encoding.ASCII.GetBytes("123456789"), 0, 9);
			stored.Close();
			zip.Close();

			zip = Zip.Open(dir + "c.zip");
			int calls = 0, last = 0;
			// Extracting "tree\\sub" recreates its path below the target folder, leaves top.txt
			// out, and reports progress that ends at 100.
			zip.Extract("tree\\sub", dir + "out", delegate (object sender, string name, int percent) { calls++; last = percent; });
			Assert.Equal(File.ReadAllBytes(tree + "sub/deep/rand.bin"), File.ReadAllBytes(dir + "out/tree/sub/deep/rand.bin"));
			Assert.Equal(File.ReadAllText(tree + "sub/nums.txt"), File.ReadAllText(dir + "out/tree/sub/nums.txt"));
			Assert.Equal(0, new FileInfo(dir + "out/tree/sub/deep/empty.txt").Length);
			Assert.False(File.Exists(dir + "out/tree/top.txt"));
			Assert.True(calls >= 4);
			Assert.Equal(100, last);

			zip.Extract("tree/top.txt", dir + "one", null);
			Assert.Equal("top level", File.ReadAllText(dir + "one/tree/top.txt"));
			// A name that climbs above the target folder is refused.
			Assert.Throws<ArgumentException>(() => zip.Extract("..\\evil.txt", dir + "one", null));
			zip.Close();

			// One byte of the stored entry's data is changed.
			byte[] bytes = File.ReadAllBytes(dir + "c.zip");
			string text = Encoding.ASCII.GetString(bytes);
			// Flipping one bit makes the data disagree with its recorded CRC, which extraction
			// detects.
			bytes[text.IndexOf("123456789") + 4] ^= 1;
			File.WriteAllBytes(dir + "c.zip", bytes);
			zip = Zip.Open(dir + "c.zip");
			Assert.Throws<ArchiveCorruptedException>(() => zip.Extract("stored.txt", dir + "bad", null));
			zip.Close();

			// A file with data but no end record is no archive, and is left as it was.
			File.WriteAllText(dir + "text.zip", "just some text, and no archive at all");
			Assert.Throws<IOException>(() => Zip.Open(dir + "text.zip"));
			Assert.Equal("just some text, and no archive at all", File.ReadAllText(dir + "text.zip"));
		}

		[Fact]
		public void PasswordProtectsEntries()
		{
			string tree = MakeTree();
			Zip zip = Zip.Create(dir + "d.zip", true);
			// This overload encrypts each entry, which then reports Encrypted alongside
			// Compressed.
			zip.Add(tree, "tree", "secret", false, null);
			zip.Close();

			zip = Zip.Open(dir + "d.zip");
			Assert.Equal(FileAttributes.Compressed | FileAttributes.Encrypted, zip.GetAttributes("tree\\top.txt").Attributes);
			zip.Extract("tree", dir + "out", "secret", null);
			Assert.Equal(File.ReadAllBytes(tree + "sub/deep/rand.bin"), File.ReadAllBytes(dir + "out/tree/sub/deep/rand.bin"));
			// Both a wrong password and a missing one make extraction fail.
			Assert.ThrowsAny<Exception>(() => zip.Extract("tree\\top.txt", dir + "wrong", "wrong", null));
			Assert.ThrowsAny<Exception>(() => zip.Extract("tree\\top.txt", dir + "none", null));

			string asked = null;
			// When no password is passed, the archive raises PasswordRequired with the entry's
			// name and uses the password the handler sets.
			zip.PasswordRequired += delegate (object sender, PasswordEventArgs e) { asked = e.FileName; e.Password = "secret"; };
			zip.Extract("tree\\top.txt", dir + "asked", null);
			Assert.Equal("tree\\top.txt", asked);
			Assert.Equal("top level", File.ReadAllText(dir + "asked/tree/top.txt"));

			// The entries behind a deleted one move down with their data descriptors.
			zip.Delete("tree\\sub\\deep\\empty.txt");
			zip.Close();
			byte[] bytes = File.ReadAllBytes(dir + "d.zip");
			zip = Zip.Open(dir + "d.zip");
			foreach (string name in new[] { "tree\\sub\\deep\\rand.bin", "tree\\sub\\nums.txt", "tree\\top.txt" })
			{
				// For each entry after the deleted one, the descriptor signature followed by its
				// CRC must still appear in the rewritten file; comparing hex strings lets the byte
				// sequence be found as a substring.
				byte[] descriptor = new byte[] { 0x50, 0x4b, 7, 8 }.Concat(BitConverter.GetBytes(zip.GetCrc(name))).ToArray();
				Assert.Contains(BitConverter.ToString(descriptor), BitConverter.ToString(bytes));
			}
			zip.Close();
		}

		[Fact]
		public void StreamsWriteAndReadEntries()
		{
			Zip zip = Zip.Create(dir + "e.zip", true);
			string text = string.Join(" ", Enumerable.Range(0, 10000));
			WriteEntry(zip, "x.txt", ZipFileMode.Add, text);
			// Update writes the pending entry, and it then reads back unchanged.
			zip.Update();
			Assert.Equal(text, Encoding.ASCII.GetString(ReadEntry(zip, "x.txt")));

			// Add refuses a name that exists, Replace refuses one that does not, and AddReplace
			// accepts either.
			Assert.Throws<IOException>(() => zip.OpenFile("x.txt", ZipFileMode.Add));
			Assert.Throws<FileNotFoundException>(() => zip.OpenFile("y.txt", ZipFileMode.Replace));
			WriteEntry(zip, "x.txt", ZipFileMode.AddReplace, "replaced");
			// Closing another archive leaves this one's pending data alone.
			Zip.Create(dir + "other.zip", true).Close();
			zip.Close();

			zip = Zip.Open(dir + "e.zip");
			Assert.Equal(new[] { "x.txt" }, zip.GetAllEntries());
			Assert.Equal("replaced", Encoding.ASCII.GetString(ReadEntry(zip, "x.txt")));
			zip.Close();
		}

		[Fact]
		public void EditsEntriesAndRewritesTheFile()
		{
			string tree = MakeTree();
			Zip zip = Zip.Create(dir + "f.zip", true);
			zip.Add(tree, "tree", false, null);
			// Creating "new1\\new2" also creates its parent "new1".
			zip.CreateDirectory("new1\\new2");
			zip.CreateDirectory("new10");
			// A comment far longer than 4 KB, the end record's search reaches it all the same.
			zip.Comment = "a comment" + new string('.', 20000);
			zip.Update();
			long size = new FileInfo(dir + "f.zip").Length;
			// Exist accepts names with leading and trailing backslashes.
			Assert.True(zip.Exist("new1") && zip.Exist("\\new1\\new2\\") && !zip.Exist("new3"));

			zip.Delete("tree\\top.txt");
			// A folder that still holds entries is deleted only when the recursive flag is passed.
			Assert.Throws<IOException>(() => zip.Delete("tree\\sub"));
			zip.Delete("tree\\sub\\deep", true);
			zip.Move("tree\\sub\\nums.txt", "new1\\new2\\n.txt");
			// Moving a folder carries its entries along, so n.txt ends up under "moved\\new2".
			zip.Move("new1", "moved");
			Assert.Throws<DirectoryNotFoundException>(() => zip.Move("moved\\new2\\n.txt", "nodir\\n.txt"));
			ZipStream open = zip.OpenFile("moved\\new2\\n.txt", ZipFileMode.Extract);
			// An entry open for reading cannot be deleted until its stream is closed.
			Assert.Throws<IOException>(() => zip.Delete("moved\\new2\\n.txt"));
			open.Close();
			zip.Close();
			// Close rewrites the file without the deleted entries, so it shrinks.
			Assert.True(new FileInfo(dir + "f.zip").Length < size);

			using (SysZip other = ZipFile.OpenRead(dir + "f.zip"))
			{
				Assert.Equal(new[] { "moved", "moved\\new2", "moved\\new2\\n.txt", "new10", "tree", "tree\\sub" }, other.Entries.Select(e => e.FullName).OrderBy(n => n));
				using (StreamReader r = new StreamReader(other.GetEntry("moved\\new2\\n.txt").Open()))
					Assert.Equal(File.ReadAllText(tree + "sub/nums.txt"), r.ReadToEnd());
			}
			zip = Zip.Open(dir + "f.zip");
			Assert.Equal("a comment" + new string('.', 20000), zip.Comment);
			zip.Close();
		}

		[Fact]
		public void AutoUpdateWritesEachChange()
		{
			Zip zip = Zip.Create(dir + "g.zip", true);
			int updating = 0, updated = 0;
			// Each automatic write raises Updating and Updated once each; the directory and the
			// new entry make two writes.
			zip.Updating += delegate { updating++; };
			zip.Updated += delegate { updated++; };
			zip.AutoUpdate = true;
			long size = new FileInfo(dir + "g.zip").Length;
			zip.CreateDirectory("d");
			Assert.True(new FileInfo(dir + "g.zip").Length > size);
			WriteEntry(zip, "d\\x.txt", ZipFileMode.Add, "auto");
			Assert.Equal(2, updated);
			Assert.Equal(2, updating);
			Assert.Equal("auto", Encoding.ASCII.GetString(ReadEntry(zip, "d\\x.txt")));
			zip.Delete("d", true);
			Assert.Equal(3, updated);
			// With every entry deleted, the file is 22 bytes, the size of a bare
			// end-of-central-directory record with no comment.
			Assert.Equal(22, new FileInfo(dir + "g.zip").Length);
			// Close closes a stream still open and writes its entry.
			zip.OpenFile("y.txt", ZipFileMode.Add).WriteByte(65);
			zip.Close();
			zip = Zip.Open(dir + "g.zip");
			Assert.Equal("A", Encoding.ASCII.GetString(ReadEntry(zip, "y.txt")));
			zip.Close();
		}
	}
}
