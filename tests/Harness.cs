using System;
using System.IO;
using Xunit;

// Mono's Windows Forms is single-threaded, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renvaren.Tests
{
	/// <summary>
	/// test.sh presses OK on each message box and first appends the box's title to the file
	/// named by MSGBOX_LOG. The tests read that file to see which boxes were shown.
	/// </summary>
	static class Harness
	{
		public static int MessageCount()
		{
			string log = Environment.GetEnvironmentVariable("MSGBOX_LOG");
			return log != null && File.Exists(log) ? File.ReadAllLines(log).Length : 0;
		}

		public static string NewFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "rv test " + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
