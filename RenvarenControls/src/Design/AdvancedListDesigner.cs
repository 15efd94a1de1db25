/*
 * Design-time designer for AdvancedList that adds Load and Save verbs, which read and write the
 * list's contents as XML files through two file dialogs. Loading is wrapped in component-change
 * notifications so the design host sees the edit. Saving only writes the file and sends no
 * notifications. Mouse hit testing passes clicks to the control only over its scroll bars.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.Design
{
	internal class AdvancedListDesigner : System.Windows.Forms.Design.ControlDesigner
	{
		private DesignerVerb[] m_verbs;
		private OpenFileDialog ofd;
		private SaveFileDialog sfd;

		public AdvancedListDesigner()
		{
			m_verbs = new DesignerVerb[2] { new DesignerVerb("Load", new EventHandler(OnLoad)), new DesignerVerb("Save", new EventHandler(OnSave))};
			// Both dialogs live as long as the designer, so each keeps its last chosen file name
			// between uses.
			ofd = new OpenFileDialog();
			ofd.Filter = "XML files|*.xml|All files|*.*";
			sfd = new SaveFileDialog();
			sfd.Filter = "XML files|*.xml|All files|*.*";			
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);
		}

		public override DesignerVerbCollection Verbs
		{
			get	
			{
				// The verb array is built once, and each call wraps it in a fresh collection.
				return new DesignerVerbCollection(m_verbs);
			}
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
					// The Changing/Changed calls around LoadXml tell the host the control is being
					// modified, so it can mark the document dirty and re-serialize it; if the
					// service is absent the load still runs, unannounced.
					IComponentChangeService componentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
					if(componentChangeService!=null)
						componentChangeService.OnComponentChanging(this.Control, null);
					((AdvancedList)this.Control).LoadXml(ofd.FileName);
					if(componentChangeService!=null)
						componentChangeService.OnComponentChanged(this.Control, null, null, null);
				}
			}
			catch(Exception ex)
			{
				// Any failure in the dialog or in LoadXml is shown through the base designer's
				// error display instead of propagating.
				DisplayError(ex);
			}
		}

		protected void OnSave(object sender, EventArgs e)
		{
			try
			{
				if(sfd.ShowDialog() == DialogResult.OK)
				{
					((AdvancedList)this.Control).SaveXml(sfd.FileName);
				}
			}
			catch(Exception ex)
			{
				DisplayError(ex);
			}
		}

		protected override bool GetHitTest(Point point)
		{
			// point arrives in screen coordinates, so it is converted to client coordinates first;
			// the result is true only over a child ScrollBar, so scroll bars respond at design
			// time while other clicks select the control.
			return this.Control.GetChildAtPoint(this.Control.PointToClient(point)) is System.Windows.Forms.ScrollBar;
		}

		internal class DesignerException : Exception
		{
			internal DesignerException()
				: base("Designer not found!")
			{
			}
		}

	}
}
