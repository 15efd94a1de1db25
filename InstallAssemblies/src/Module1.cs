/*
 * Installs or uninstalls a control's assemblies for the desktop .NET Framework, the .NET Compact
 * Framework, or both, and places the control in the Visual Studio toolbox through late-bound DTE
 * automation. Main reads the first argument as a two-character option followed by optional mode
 * and designer flags. It joins the middle arguments into the source folder and takes the last
 * argument as the control name. After reading both framework install roots from the registry, "-i"
 * copies files, opens the readme and adds toolbox items, while "-u" removes toolbox items and then
 * deletes the files. Copy and delete failures are reported in one message, while readme and
 * toolbox failures are ignored.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System.IO;
namespace InstallAssemblies
{
	sealed class Module1
	{
		[STAThread]
		public static void Main(string[] @params)
		{
			object dte = null;
			object toolbox;
			string sourceFolder = "";
			bool Err;
			string controlName = "";
			string mode = "";
			string options = null;
			RegistryKey dirKey;
			string configPath;
			string compactFrameworkRoot;
			string designerOption = "";
			string frameworkRoot;
			// Arguments are parsed only when there are at least four; with fewer, options stays
			// null and neither branch runs. Example: "-ifg C:\My Setup\ MyCtrl" gives options
			// "-i", mode "f", designerOption "g", source folder "C:\My Setup\" and control
			// "MyCtrl".
			if (@params.Length > 3)
			{
				for (int i = 1; i <= @params.Length - 3; i++)
					sourceFolder += @params[i] + " ";
				// The first argument must have at least two characters, or this indexing throws.
				options = @params[0][0] + "" + @params[0][1];
				if (@params[0].Length > 2)
				{
					// Mode "f" handles both frameworks, "d" only the desktop framework and "c"
					// only the compact framework; it defaults to "f" when the character is absent.
					mode = "" + @params[0][2];
				}
				else
				{
					mode = "f";
				}

				if (@params[0].Length > 3)
				{
					// A fourth character of "g" skips the compact framework designer assembly on
					// both install and uninstall.
					designerOption = "" + @params[0][3];
				}
				else
				{
					designerOption = "";
				}

				sourceFolder += @params[@params.Length - 2];
				controlName = @params[@params.Length - 1];
			}
			// Read information about .NET CF presence on system
			configPath = "SOFTWARE\\Microsoft\\.NETCompactFramework";
			dirKey = Registry.LocalMachine.OpenSubKey(configPath);
			// Desktop-only mode needs nothing from the compact framework, so only it goes on
			// when the key is absent.
			if (dirKey == null && mode != "d")
			{
				Interaction.MsgBox("Cannot find .NET Compact Framework. You must copy control assembly and designer assembly manualy.", MsgBoxStyle.Information, null);
				return;
			}
			// When the key is absent (possible here only in mode "d"), the null-conditional keeps
			// this from throwing, and the value goes unused because compact framework paths are
			// built only in modes "f" and "c".
			compactFrameworkRoot = Conversions.ToString(dirKey?.GetValue("sdkInstallRoot"));
			// Read information about .NET Framework presence on system
			configPath = "SOFTWARE\\Microsoft\\.NETFramework";
			dirKey = Registry.LocalMachine.OpenSubKey(configPath);
			if (dirKey == null)
			{
				Interaction.MsgBox("Cannot find .NET Framework. You must copy control assembly manualy.", MsgBoxStyle.Information, null);
				return;
			}
			// Version folders are appended directly to this root, so it must end with a path
			// separator.
			frameworkRoot = Conversions.ToString(dirKey.GetValue("InstallRoot"));
			if (options == "-i")
			{
				// Installation
				Err = false;
				// Each copy block stops at its first failing file and sets Err, but the other
				// block still runs.
				if (mode == "f" || mode == "d")
				{
					// Copy desktop assembly
					try
					{
						File.Copy(sourceFolder + "desktop\\" + controlName + ".dll", frameworkRoot + "v1.1.4322\\" + controlName + ".dll", true);
						File.Copy(sourceFolder + "desktop\\" + controlName + ".xml", frameworkRoot + "v1.1.4322\\" + controlName + ".xml", true);
					}
					catch (Exception)
					{
						Err = true;
					}
				}

				if (mode == "f" || mode == "c")
				{
					// Copy .NET CF assemblies
					try
					{
						File.Copy(sourceFolder + "cf\\" + controlName + ".dll", compactFrameworkRoot + "v1.0.5000\\Windows CE\\" + controlName + ".dll", true);
						File.Copy(sourceFolder + "cf\\" + controlName + ".xml", compactFrameworkRoot + "v1.0.5000\\Windows CE\\" + controlName + ".xml", true);
						// The designer assembly goes into a separate Designer subfolder under the
						// compact framework root.
						if (designerOption != "g")
						{
							File.Copy(sourceFolder + "cf\\" + controlName + "Designer.dll", compactFrameworkRoot + "v1.0.5000\\Windows CE\\Designer\\" + controlName + "Designer.dll", true);
						}
					}
					catch (Exception)
					{
						Err = true;
					}
				}

				if (Err)
				{
					Interaction.MsgBox("Error while copying assebly files!", MsgBoxStyle.Critical, null);
				}
				// Open readme file
				try
				{
					// A readme that is missing or cannot be opened is silently ignored.
					Process.Start(sourceFolder + "install\\readme.txt");
				}
				catch (Exception)
				{
				}

				try
				{
					// If the ProgID is not registered, the type is null and CreateInstance throws.
					// The outer catch then ends the toolbox step, and dte stays null so the
					// finally block skips Quit.
					Type progIDType = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
					// The second argument allows a non-public constructor to be used.
					dte = Activator.CreateInstance(progIDType, true);
					NewLateBinding.LateSet(dte, null, "SuppressUI", new object[] { true }, null, null);
					// Looks up the toolbox window in DTE.Windows by its GUID and takes its Object
					// property, the toolbox automation object.
					toolbox = NewLateBinding.LateGet(NewLateBinding.LateIndexGet(NewLateBinding.LateGet(dte, null, "Windows", new object[0], null, null, null), new object[] { "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" }, null), null, "Object", new object[0], null, null, null);
					object toolboxTab;
					// The compact framework designer assembly is added only where its set was installed.
					if (mode == "f" || mode == "c")
					{
						toolboxTab = NewLateBinding.LateGet(NewLateBinding.LateGet(toolbox, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Device Controls" }, null, null, null);
						NewLateBinding.LateCall(toolboxTab, null, "Activate", new object[0], null, null, null, true);
						try
						{
							// Item throws when no entry with this name exists yet, and the empty
							// catch lets a first install continue to the Add.
							NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { controlName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
						}
						catch (Exception)
						{
						}
						// 8 is passed unchanged as the format argument.
						var deviceArguments = new object[] { controlName, compactFrameworkRoot + "v1.0.5000\\Windows CE\\Designer\\" + controlName + "Designer.dll", 8 };
						// Marking only the first argument for copy-back lets the late-bound Add
						// write back to it, so controlName can change and the Windows Forms block
						// then uses the returned name.
						var deviceCopyBack = new bool[] { true, false, false };
						NewLateBinding.LateCall(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Add", deviceArguments, null, null, deviceCopyBack, true);
						if (deviceCopyBack[0])
						{
							controlName = Conversions.ToString(deviceArguments[0]);
						}
					}

					toolboxTab = NewLateBinding.LateGet(NewLateBinding.LateGet(toolbox, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Windows Forms" }, null, null, null);
					NewLateBinding.LateCall(toolboxTab, null, "Activate", new object[0], null, null, null, true);
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { controlName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception)
					{
					}
					// The desktop toolbox item points at the assembly copied into the v1.1.4322
					// folder.
					var formsArguments = new object[] { controlName, frameworkRoot + "v1.1.4322\\" + controlName + ".dll", 8 };
					var formsCopyBack = new bool[] { true, false, false };
					NewLateBinding.LateCall(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Add", formsArguments, null, null, formsCopyBack, true);
					if (formsCopyBack[0])
					{
						controlName = Conversions.ToString(formsArguments[0]);
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// Quit closes the Visual Studio instance started above, and ReleaseComObject
					// drops this process's reference to it; any failure during cleanup is ignored.
					try
					{
						if (dte != null)
						{
							NewLateBinding.LateCall(dte, null, "Quit", new object[0], null, null, null, true);
							Marshal.ReleaseComObject(dte);
							dte = null;
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// Install and uninstall are separate checks, but options can match only one of them.
			if (options == "-u")
			{
				// Uninstall
				Err = false;
				try
				{
					// Open VS, get toolbox handle
					Type progIDType = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
					dte = Activator.CreateInstance(progIDType, true);
					NewLateBinding.LateSet(dte, null, "SuppressUI", new object[] { true }, null, null);
					toolbox = NewLateBinding.LateGet(NewLateBinding.LateIndexGet(NewLateBinding.LateGet(dte, null, "Windows", new object[0], null, null, null), new object[] { "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" }, null), null, "Object", new object[0], null, null, null);
					object toolboxTab = NewLateBinding.LateGet(NewLateBinding.LateGet(toolbox, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Device Controls" }, null, null, null);
					// Uninstall removes the control from both tabs regardless of mode, so a
					// missing tab ends the toolbox step through the outer catch.
					NewLateBinding.LateCall(toolboxTab, null, "Activate", new object[0], null, null, null, false);
					// Remove component from tabs first
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { controlName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception)
					{
					}

					toolboxTab = NewLateBinding.LateGet(NewLateBinding.LateGet(toolbox, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Windows Forms" }, null, null, null);
					NewLateBinding.LateCall(toolboxTab, null, "Activate", new object[0], null, null, null, false);
					// Remove component from tabs first
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(toolboxTab, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { controlName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception)
					{
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					try
					{
						if (dte != null)
						{
							NewLateBinding.LateCall(dte, null, "Quit", new object[0], null, null, null, false);
							Marshal.ReleaseComObject(dte);
							dte = null;
						}
					}
					catch (Exception)
					{
					}
				}

				// Files are deleted after the toolbox step whether or not that step succeeded.
				// File.Delete does not throw for a missing file, so Err reports only other
				// failures, such as a missing directory or a locked file.
				if (mode == "f" || mode == "d")
				{
					// Delete desktop assembly
					try
					{
						File.Delete(frameworkRoot + "v1.1.4322\\" + controlName + ".dll");
						File.Delete(frameworkRoot + "v1.1.4322\\" + controlName + ".xml");
					}
					catch (Exception)
					{
						Err = true;
					}
				}

				if (mode == "f" || mode == "c")
				{
					// Delete .NET CF assemblies
					try
					{
						File.Delete(compactFrameworkRoot + "v1.0.5000\\Windows CE\\" + controlName + ".dll");
						File.Delete(compactFrameworkRoot + "v1.0.5000\\Windows CE\\" + controlName + ".xml");
						// The same designer flag as install decides whether the designer assembly
						// is removed.
						if (designerOption != "g")
						{
							File.Delete(compactFrameworkRoot + "v1.0.5000\\Windows CE\\Designer\\" + controlName + "Designer.dll");
						}
					}
					catch (Exception)
					{
						Err = true;
					}
				}

				// A single message covers failures from either delete block.
				if (Err)
				{
					Interaction.MsgBox("Error while removing assebly files!", MsgBoxStyle.Critical, null);
				}
			}
		}
	}
}
