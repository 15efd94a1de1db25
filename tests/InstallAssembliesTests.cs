/*
 * Runs the InstallAssemblies program's Main through reflection against a temporary source tree and
 * temporary framework roots named in the registry, then checks which target files exist. The
 * constructor sets up source files, version folders and registry keys; each test calls Run with an
 * option string and compares what Installed reports.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Renvaren.Tests
{
	public class InstallAssembliesTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own three fresh
		/// folders.
		/// </summary>
		string source = Harness.NewFolder();
		string netRoot = Harness.NewFolder();
		string cfRoot = Harness.NewFolder();

		public InstallAssembliesTests()
		{
			foreach (string f in new[] { "desktop/N.dll", "desktop/N.xml", "cf/N.dll", "cf/N.xml", "cf/NDesigner.dll", "install/readme.txt" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(source + f));
				// Each file holds its own relative path, so a copied target shows which source it
				// came from.
				File.WriteAllText(source + f, f);
			}
			Directory.CreateDirectory(netRoot + "v1.1.4322");
			Directory.CreateDirectory(cfRoot + "v1.0.5000/Windows CE/Designer");
			SetKeys(true, true);
		}

		static void SetKeys(bool cf, bool net)
		{
			// Passing false makes a missing key no error; the keys are created with empty roots
			// that Run fills in.
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft", false);
			if (cf)
				Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\.NETCompactFramework").SetValue("sdkInstallRoot", "");
			if (net)
				Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\.NETFramework").SetValue("InstallRoot", "");
		}

		void Run(string options)
		{
			// Only keys SetKeys left in place get the temp roots, so a test that dropped a key
			// keeps it absent.
			if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\.NETCompactFramework") != null)
				Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\.NETCompactFramework").SetValue("sdkInstallRoot", cfRoot);
			if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\.NETFramework") != null)
				Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\.NETFramework").SetValue("InstallRoot", netRoot);
			// The folder has a space, so it arrives as two words, as from a shell.
			string[] words = source.Split(' ');
			// For a source of "/tmp/rv test 1a2b3c4d/" the args are "-if", "/tmp/rv", "test",
			// "1a2b3c4d/", "N".
			string[] args = new string[words.Length + 2];
			args[0] = options;
			words.CopyTo(args, 1);
			args[args.Length - 1] = "N";
			Type module = Type.GetType("InstallAssemblies.Module1, InstallAssemblies", true);
			module.GetMethod("Main").Invoke(null, new object[] { args });
		}

		string[] Installed()
		{
			string[] files = { netRoot + "v1.1.4322/N.dll", netRoot + "v1.1.4322/N.xml", cfRoot + "v1.0.5000/Windows CE/N.dll", cfRoot + "v1.0.5000/Windows CE/N.xml", cfRoot + "v1.0.5000/Windows CE/Designer/NDesigner.dll" };
			// Existing files come back in the listed order, so array comparisons also check order.
			return Array.FindAll(files, File.Exists);
		}

		[Fact]
		public void InstallCopiesTheChosenSets()
		{
			Run("-if");
			Assert.Equal(5, Installed().Length);
			Assert.Equal("cf/NDesigner.dll", File.ReadAllText(cfRoot + "v1.0.5000/Windows CE/Designer/NDesigner.dll"));
			// Deleting the targets between runs makes each assertion count only what the next
			// option installs.
			foreach (string f in Installed()) File.Delete(f);

			Run("-id");
			Assert.Equal(new[] { netRoot + "v1.1.4322/N.dll", netRoot + "v1.1.4322/N.xml" }, Installed());
			foreach (string f in Installed()) File.Delete(f);

			Run("-icg");
			Assert.Equal(new[] { cfRoot + "v1.0.5000/Windows CE/N.dll", cfRoot + "v1.0.5000/Windows CE/N.xml" }, Installed());
		}

		[Fact]
		public void MissingSourceFileShowsTheErrorAndCopiesTheRest()
		{
			File.Delete(source + "desktop/N.xml");
			int shown = Harness.MessageCount();
			Run("-if");
			Assert.Equal(shown + 1, Harness.MessageCount());
			// The failed xml copy ends the desktop block after its dll; the compact set is whole.
			Assert.Equal(4, Installed().Length);
		}

		[Fact]
		public void UninstallDeletesTheChosenSets()
		{
			Run("-if");
			Run("-ud");
			Assert.Equal(3, Installed().Length);
			Run("-uf");
			Assert.Empty(Installed());
		}

		[Theory]
		[InlineData(false, true)]
		[InlineData(true, false)]
		public void MissingFrameworkKeyShowsTheMessageAndDoesNothing(bool cf, bool net)
		{
			SetKeys(cf, net);
			// This planted desktop target must come through both runs unchanged.
			File.WriteAllText(netRoot + "v1.1.4322/N.dll", "old");
			int shown = Harness.MessageCount();
			Run("-if");
			Run("-uf");
			Assert.Equal(shown + 2, Harness.MessageCount());
			Assert.Equal(new[] { netRoot + "v1.1.4322/N.dll" }, Installed());
			Assert.Equal("old", File.ReadAllText(netRoot + "v1.1.4322/N.dll"));
		}
	}
}
