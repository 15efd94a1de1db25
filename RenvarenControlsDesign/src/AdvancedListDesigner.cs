/*
 * Adds three design-time verbs to an AdvancedList. Load reads a layout from an XML file chosen in
 * an open dialog, and Save writes the layout to a file chosen in a save dialog. Design writes the
 * layout to a temporary file and passes it to an external designer dialog found through the
 * registry. If that dialog returns OK, the file is reloaded into the control. Load and Design wrap
 * each reload in changing/changed notifications from IComponentChangeService. At design time,
 * mouse input reaches the control itself only over a child scroll bar.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;

using Microsoft.Win32;
using System.Reflection;

namespace Renvaren.Controls.Design
{
	/// <summary>
	/// A designer for AdvancedList that offers verbs to load, save and visually design the list layout
	/// </summary>
	internal class AdvancedListDesigner : System.Windows.Forms.Design.ControlDesigner
	{		
		#region local class
		/// <summary>
		/// An exception class thrown when the external designer cannot be found
		/// </summary>
		internal class DesignerException : Exception
		{	
			/// <summary>
			/// Only OnDesign throws this, when the registry key or either of its two values is
			/// missing. OnDesign catches it apart from other errors and shows a fixed message box
			/// instead of calling DisplayError.
			/// </summary>
			internal DesignerException(): base("Designer not found!")
			{
			}
		}

		#endregion

		#region members
		/// <summary>
		/// Built once in the constructor. Verbs wraps this same array in a new collection on every
		/// request.
		/// </summary>
		private System.ComponentModel.Design.DesignerVerb[] m_verbs;
		/// <summary>
		/// Both dialogs are fields, so the same instance and its FileName are reused each time a
		/// verb runs.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.SaveFileDialog sfd;
		#endregion

		#region constructor
		/// <summary>
		/// Creates the designer verbs and the file dialogs
		/// </summary>
		public AdvancedListDesigner() : base()
		{
			// Each verb calls a handler below. The handlers reach the list through the designer's
			// Control property, so they depend on Initialize having attached the component.
			m_verbs = new System.ComponentModel.Design.DesignerVerb[]
                { 
				    new System.ComponentModel.Design.DesignerVerb("Load", new EventHandler(OnLoad)),
				    new System.ComponentModel.Design.DesignerVerb("Save", new EventHandler(OnSave)),
				    new System.ComponentModel.Design.DesignerVerb("Design", new EventHandler(OnDesign))
                };

			ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.Filter = "XML files|*.xml|All files|*.*";

			sfd = new System.Windows.Forms.SaveFileDialog();
			sfd.Filter = "XML files|*.xml|All files|*.*";
		}
		#endregion

		#region methods
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
		}

		public override DesignerVerbCollection Verbs
		{
			get {return new DesignerVerbCollection(m_verbs);}
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);
		}

		protected void OnLoad(object sender, EventArgs e)
		{
			try
			{	
				if(ofd.ShowDialog() == DialogResult.OK)
				{
					// The service may be absent, so both notifications are guarded.
					// OnComponentChanging must come before LoadXml and OnComponentChanged after
					// it, so the host can register the modification.
					IComponentChangeService cc = (IComponentChangeService)GetService(typeof(IComponentChangeService));               
                    if (cc != null)
                    {
                        cc.OnComponentChanging(Control, null);
                    }
					
					AdvancedList control = Control as AdvancedList;
                    Debug.Assert(control != null && control.DbConnector != null, "Invalid object.");

                    control.LoadXml(ofd.FileName);

                    if (cc != null)
                    {
                        cc.OnComponentChanged(Control, null, null, null);
                    }
				}
			}
			catch(Exception ex)
			{
				// Failures in the dialog, the load or the notifications are reported here and not
				// thrown into the designer host.
				DisplayError(ex);
			}
		}

		protected void OnSave(object sender, EventArgs e)
		{
			try
			{
				// Save raises no change notifications; it only writes the file.
				if(sfd.ShowDialog() == DialogResult.OK)
				{
					AdvancedList control = Control as AdvancedList;
                    Debug.Assert(control != null && control.DbConnector != null, "Invalid object.");
                    control.SaveXml(sfd.FileName);
				}
			}
			catch(Exception ex)
			{
                DisplayError(ex);
			}
		}

		protected void OnDesign(object sender, EventArgs e)
		{
			// Declared outside the try so that finally can delete the temporary file whatever
			// happens. It stays null if GetTempFileName itself fails.
			string fileName = null;
			try
			{
				// GetTempFileName creates an empty file with a unique name. The current layout is
				// written into it for the external designer to read.
				fileName = System.IO.Path.GetTempFileName();
				AdvancedList control = Control as AdvancedList;
                Debug.Assert(control != null && control.DbConnector != null, "Invalid object.");
                control.SaveXml(fileName);

				// The designer is located by two string values under this key in HKLM: an assembly
				// path and a class name. A missing key or value raises DesignerException.
				RegistryKey keyDesigner = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Renvaren AdvancedList");
				if (keyDesigner == null)
				{
					throw new DesignerException();
				}

				//find the designer
				string assemblyFile = keyDesigner.GetValue(@"DesignerAssembly") as string;
				string designerClass = keyDesigner.GetValue(@"DesignerClass") as string;
				// Closed before the values are checked, so the handle is released even when a
				// value is missing.
				keyDesigner.Close();
				if (assemblyFile == null || designerClass == null)
				{
					throw new DesignerException();
				}

				//load designer assembly
				Assembly asm = Assembly.LoadFile(assemblyFile);
				Type designerType = asm.GetType(designerClass);
				// The designer type is reached only through reflection and is created with the
				// temporary file path as its single constructor argument.
				object designerDialog = Activator.CreateInstance(designerType, new object[]{fileName});

				// ShowDialog is called by reflection with no parameters. Both sides are compared
				// as integers, so a boxed DialogResult.OK converts to 1 and matches.
				object result = designerDialog.GetType().GetMethod("ShowDialog", new Type[0]).Invoke(designerDialog, null);
				if(Convert.ToInt32(DialogResult.OK) == Convert.ToInt32(result))
				{
					IComponentChangeService cc = (IComponentChangeService)GetService(typeof(IComponentChangeService));               
                    if (cc != null)
                    {
                        cc.OnComponentChanging(Control, null);
                    }

                    // Reloads the same temporary file, which the external designer may have
                    // rewritten. The reload is bracketed by change notifications as in OnLoad.
                    control.LoadXml(fileName);

                    if (cc != null)
                    {
                        cc.OnComponentChanged(Control, null, null, null);
                    }
				}
			}
			catch (DesignerException)
			{
				MessageBox.Show("AdvancedList Designer was not found.\nThe Designer is a bonus tool for AdvancedList Profesional licence.\n\nConsult www.vendor.example for further assistance.", "No designer.");
			}
			catch(Exception ex)
			{
                DisplayError(ex);
			}
			finally
			{
				// Errors from the delete are swallowed, so cleanup never replaces the outcome or
				// the error of the verb.
				try
				{
					if (fileName != null)
					{
						File.Delete(fileName);
					}
				}
				catch 
				{
				}
			}
		}

		/// <summary>
		/// The point arrives in screen coordinates. This returns true only over a child ScrollBar,
		/// so clicks there reach the control and scroll it, while all other clicks go to the
		/// designer.
		/// </summary>
		protected override bool GetHitTest(Point point)
        {
            Point p = Control.PointToClient(point);
            return Control.GetChildAtPoint(p) is ScrollBar;
        }

		#endregion
	}
}
