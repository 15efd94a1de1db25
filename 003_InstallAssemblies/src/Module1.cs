using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.IO;
namespace InstallAssemblies
{
	/// <summary>
	/// Entry point of the setup helper. It copies or deletes the control's assemblies and adds or
	/// removes the control's toolbox entries through IDE automation.
	/// </summary>
	sealed class Module1
	{
		/// <summary>
		/// Arguments are "&lt;opts&gt; &lt;folder words...&gt; &lt;name&gt;". With fewer than four
		/// arguments, options stays null, so nothing is installed or removed, but the registry
		/// checks below still run.
		/// </summary>
		[STAThread]
		public static void Main(string[] @params)
		{
			object dte2 = null;
			object dte2app;
			string AddinsFolder = "";
			bool Err;
			string AddinName = "";
			string mode = "";
			string options = null;
			Microsoft.Win32.RegistryKey dirKey;
			string configPath;
			string installPath;
			string TBoxTab = "";
			string dte2tb;
			if (@params.Length > 3)
			{
				int loopTo = @params.Length - 3;
				// The shell splits a folder with spaces, so the middle words are rejoined. For
				// example, "-icg C:\My Files\ Ctl" gives the folder "C:\My Files\" and the name
				// "Ctl". The folder must end with a backslash because subfolder names are appended
				// directly.
				for (int i = 1; i <= loopTo; i++)
					AddinsFolder += "" + @params[i] + " ";
				// The first argument needs at least two characters. Only "-i" and "-u" lead to any
				// action.
				options = @params[0][0] + "" + @params[0][1];
				if (@params[0].Length > 2)
				{
					// Mode "f" handles both assembly sets, "d" only desktop, "c" only compact
					// framework. The comparisons below are case-sensitive.
					mode = "" + @params[0][2];
				}
				else
				{
					mode = "f";
				}

				if (@params[0].Length > 3)
				{
					// A fourth character "g" skips copying and deleting the Designer assembly.
					TBoxTab = "" + @params[0][3];
				}
				else
				{
					TBoxTab = "";
				}

				AddinsFolder += @params[@params.Length - 2];
				AddinName = "" + @params[@params.Length - 1];
			}
			// Read information about .NET CF presence on system
			configPath = "SOFTWARE\\Microsoft\\.NETCompactFramework";
			dirKey = Registry.LocalMachine.OpenSubKey(configPath);
			// Desktop-only mode needs nothing from the compact framework, so only it goes on
			// when the key is absent.
			if (dirKey == null && StringType.StrCmp(mode, "d", false) != 0)
			{
				Interaction.MsgBox("Cannot find .NET Compact Framework. You must copy control assembly and designer assembly manualy.", (Microsoft.VisualBasic.MsgBoxStyle)(Constants.vbInformation), null);
				return;
			}
			// Both registry roots are concatenated directly with folder names, so they must end
			// with a backslash.
			installPath = Conversions.ToString(dirKey?.GetValue("sdkInstallRoot"));
			// Read information about .NET Framework presence on system
			configPath = "SOFTWARE\\Microsoft\\.NETFramework";
			dirKey = Registry.LocalMachine.OpenSubKey(configPath);
			if (dirKey == null)
			{
				Interaction.MsgBox("Cannot find .NET Framework. You must copy control assembly manualy.", (Microsoft.VisualBasic.MsgBoxStyle)(Constants.vbInformation), null);
				return;
			}
			dte2tb = Conversions.ToString(dirKey.GetValue("InstallRoot"));
			if (StringType.StrCmp(options, "-i", false) == 0)
			{
				// Installation
				Err = false;
				// One error flag covers every copy. A failed dll copy skips the xml copy in the
				// same block, and the message is shown only once.
				if (StringType.StrCmp(mode, "f", false) == 0 | StringType.StrCmp(mode, "d", false) == 0)
				{
					// Copy desktop assembly
					try
					{
						// Overwrite is true so a reinstall replaces existing files.
						File.Copy(AddinsFolder + "desktop\\" + AddinName + ".dll", dte2tb + "v1.1.4322\\" + AddinName + ".dll", true);
						File.Copy(AddinsFolder + "desktop\\" + AddinName + ".xml", dte2tb + "v1.1.4322\\" + AddinName + ".xml", true);
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						Err = true;
						ProjectData.ClearProjectError();
					}
				}

				if (StringType.StrCmp(mode, "f", false) == 0 | StringType.StrCmp(mode, "c", false) == 0)
				{
					// Copy .NET CF assemblies
					try
					{
						File.Copy(AddinsFolder + "cf\\" + AddinName + ".dll", installPath + "v1.0.5000\\Windows CE\\" + AddinName + ".dll", true);
						File.Copy(AddinsFolder + "cf\\" + AddinName + ".xml", installPath + "v1.0.5000\\Windows CE\\" + AddinName + ".xml", true);
						if (StringType.StrCmp(TBoxTab, "g", false) != 0)
						{
							File.Copy(AddinsFolder + "cf\\" + AddinName + "Designer.dll", installPath + "v1.0.5000\\Windows CE\\Designer\\" + AddinName + "Designer.dll", true);
						}
					}
					catch (Exception ex1)
					{
						ProjectData.SetProjectError(ex1);
						Err = true;
						ProjectData.ClearProjectError();
					}
				}

				if (Err)
				{
					Interaction.MsgBox("Error while copying assebly files!", (Microsoft.VisualBasic.MsgBoxStyle)(Constants.vbCritical), null);
				}
				// Open readme file
				try
				{
					Process.Start(AddinsFolder + "install\\readme.txt");
				}
				catch (Exception ex2)
				{
					ProjectData.SetProjectError(ex2);
					ProjectData.ClearProjectError();
				}

				try
				{
					System.Type progIDType;
					// If the ProgID is not registered, the type is null and CreateInstance throws.
					// The outer catch then ends the toolbox step, and dte2 stays null so the
					// finally block skips Quit.
					progIDType = System.Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
					dte2 = RuntimeHelpers.GetObjectValue(Activator.CreateInstance(progIDType, true));
					NewLateBinding.LateSet(dte2, null, "SuppressUI", new object[] { true }, null, null);
					// The window found by this GUID is used, through its Object, as the holder of
					// ToolBoxTabs.
					dte2app = NewLateBinding.LateGet(NewLateBinding.LateIndexGet(NewLateBinding.LateGet(dte2, null, "Windows", new object[0], null, null, null), new object[] { "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" }, null), null, "Object", new object[0], null, null, null);
					object dte2tbx;
					// The compact framework designer assembly is added only where its set was installed.
					if (StringType.StrCmp(mode, "f", false) == 0 | StringType.StrCmp(mode, "c", false) == 0)
					{
						// If this tab is missing, Item throws and the outer catch also skips the
						// Windows Forms tab.
						dte2tbx = NewLateBinding.LateGet(NewLateBinding.LateGet(dte2app, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Device Controls" }, null, null, null);
						NewLateBinding.LateCall(dte2tbx, null, "Activate", new object[0], null, null, null, true);
						try
						{
							// An existing entry is deleted first so a rerun does not add a duplicate.
							// If no entry exists, the exception is ignored.
							NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { AddinName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
						}
						catch (Exception ex3)
						{
							ProjectData.SetProjectError(ex3);
							ProjectData.ClearProjectError();
						}
						// 8 is passed unchanged as the format argument.
						var argOptions = new object[] { AddinName, installPath + "v1.0.5000\\Windows CE\\Designer\\" + AddinName + "Designer.dll", 8 };
						// Only the first argument, the name, is copied back if the callee changed it.
						var optionalValue = new bool[] { true, false, false };
						NewLateBinding.LateCall(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Add", argOptions, null, null, optionalValue, true);
						if (optionalValue[0])
						{
							// A copied-back name is used for the Windows Forms lookup and path below.
							AddinName = Conversions.ToString(argOptions[0]);
						}
					}

					dte2tbx = NewLateBinding.LateGet(NewLateBinding.LateGet(dte2app, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Windows Forms" }, null, null, null);
					NewLateBinding.LateCall(dte2tbx, null, "Activate", new object[0], null, null, null, true);
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { AddinName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception ex4)
					{
						ProjectData.SetProjectError(ex4);
						ProjectData.ClearProjectError();
					}
					var argOptions1 = new object[] { AddinName, dte2tb + "v1.1.4322\\" + AddinName + ".dll", 8 };
					var optionalValue1 = new bool[] { true, false, false };
					NewLateBinding.LateCall(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Add", argOptions1, null, null, optionalValue1, true);
					if (optionalValue1[0])
					{
						AddinName = Conversions.ToString(argOptions1[0]);
					}
				}
				catch (Exception ex6)
				{
					ProjectData.SetProjectError(ex6);
					ProjectData.ClearProjectError();
				}
				finally
				{
					try
					{
						if (dte2 is object)
						{
							// Quitting and releasing keeps the automated instance from staying
							// alive after setup ends.
							NewLateBinding.LateCall(dte2, null, "Quit", new object[0], null, null, null, true);
							Marshal.ReleaseComObject(RuntimeHelpers.GetObjectValue(dte2));
							dte2 = null;
						}
					}
					catch (Exception ex10)
					{
						ProjectData.SetProjectError(ex10);
						ProjectData.ClearProjectError();
					}
				}
			}

			if (StringType.StrCmp(options, "-u", false) == 0)
			{
				// Uninstall
				Err = false;
				try
				{
					// Open VS, get toolbox handle
					System.Type progIDType;
					progIDType = System.Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
					dte2 = RuntimeHelpers.GetObjectValue(Activator.CreateInstance(progIDType, true));
					NewLateBinding.LateSet(dte2, null, "SuppressUI", new object[] { true }, null, null);
					dte2app = NewLateBinding.LateGet(NewLateBinding.LateIndexGet(NewLateBinding.LateGet(dte2, null, "Windows", new object[0], null, null, null), new object[] { "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" }, null), null, "Object", new object[0], null, null, null);
					object dte2tbx;
					dte2tbx = NewLateBinding.LateGet(NewLateBinding.LateGet(dte2app, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Device Controls" }, null, null, null);
					NewLateBinding.LateCall(dte2tbx, null, "Activate", new object[0], null, null, null, false);
					// Remove component from tabs first
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { AddinName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception ex11)
					{
						ProjectData.SetProjectError(ex11);
						ProjectData.ClearProjectError();
					}

					dte2tbx = NewLateBinding.LateGet(NewLateBinding.LateGet(dte2app, null, "ToolBoxTabs", new object[0], null, null, null), null, "Item", new object[] { "Windows Forms" }, null, null, null);
					NewLateBinding.LateCall(dte2tbx, null, "Activate", new object[0], null, null, null, false);
					// Remove component from tabs first
					try
					{
						NewLateBinding.LateCall(NewLateBinding.LateGet(NewLateBinding.LateGet(dte2tbx, null, "ToolBoxItems", new object[0], null, null, null), null, "Item", new object[] { AddinName }, null, null, null), null, "Delete", new object[0], null, null, null, true);
					}
					catch (Exception ex12)
					{
						ProjectData.SetProjectError(ex12);
						ProjectData.ClearProjectError();
					}
				}
				catch (Exception ex9)
				{
					ProjectData.SetProjectError(ex9);
					ProjectData.ClearProjectError();
				}
				finally
				{
					try
					{
						if (dte2 is object)
						{
							NewLateBinding.LateCall(dte2, null, "Quit", new object[0], null, null, null, false);
							Marshal.ReleaseComObject(RuntimeHelpers.GetObjectValue(dte2));
							dte2 = null;
						}
					}
					catch (Exception ex13)
					{
						ProjectData.SetProjectError(ex13);
						ProjectData.ClearProjectError();
					}
				}

				if (StringType.StrCmp(mode, "f", false) == 0 | StringType.StrCmp(mode, "d", false) == 0)
				{
					// Delete desktop assembly
					try
					{
						// File.Delete does not throw for a missing file, so the flag is set only
						// for failures such as a missing folder or denied access.
						File.Delete(dte2tb + "v1.1.4322\\" + AddinName + ".dll");
						File.Delete(dte2tb + "v1.1.4322\\" + AddinName + ".xml");
					}
					catch (Exception ex14)
					{
						ProjectData.SetProjectError(ex14);
						Err = true;
						ProjectData.ClearProjectError();
					}
				}

				if (StringType.StrCmp(mode, "f", false) == 0 | StringType.StrCmp(mode, "c", false) == 0)
				{
					// Delete .NET CF assemblies
					try
					{
						File.Delete(installPath + "v1.0.5000\\Windows CE\\" + AddinName + ".dll");
						File.Delete(installPath + "v1.0.5000\\Windows CE\\" + AddinName + ".xml");
						if (StringType.StrCmp(TBoxTab, "g", false) != 0)
						{
							File.Delete(installPath + "v1.0.5000\\Windows CE\\Designer\\" + AddinName + "Designer.dll");
						}
					}
					catch (Exception ex15)
					{
						ProjectData.SetProjectError(ex15);
						Err = true;
						ProjectData.ClearProjectError();
					}
				}

				if (Err)
				{
					Interaction.MsgBox("Error while removing assebly files!", (Microsoft.VisualBasic.MsgBoxStyle)(Constants.vbCritical), null);
				}
			}
		}
	}
}
