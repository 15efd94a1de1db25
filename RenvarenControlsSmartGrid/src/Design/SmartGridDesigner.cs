/*
 * Supports the grid at design time. Type converters let the property grid expand columns, rows and
 * styles and let the designer serializer write them as code, while the designer adds Load and Save
 * verbs and passes scrollbar clicks through to the control. Columns and styles are written as a
 * parameterless constructor call followed by property assignments, and rows as one complete
 * constructor call with height and string data. ColumnStyleConverter turns a column property into
 * a drop-down of the owning grid's style names.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Renvaren.Controls.SmartGrid.Design
{
	/// <summary>
	/// Shows a Column as an expandable node in the property grid and lets the designer serializer
	/// write it as code.
	/// </summary>
	internal class ColumnConverter: System.ComponentModel.ExpandableObjectConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, 
			Attribute[] attributes)
		{
			if (value is Column)
			{
				return TypeDescriptor.GetProperties(value, attributes);
			}
			return base.GetProperties (context, value, attributes);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			else if (destinationType == typeof(string))
			{
				return true;
			}
			else
			{
				return base.CanConvertTo (context, destinationType);
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, 
			object value, Type destinationType) 
		{
			if (destinationType == typeof(InstanceDescriptor) && value != null)
			{
				Type type = value.GetType();
				// Uses the runtime type's public parameterless constructor. False marks the
				// description as incomplete, so the serializer also writes the object's
				// properties; without such a constructor the base converter decides.
				System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[]{});
				if (ctor != null)
					return new InstanceDescriptor(ctor, new object[]{}, false);
			}
			if (destinationType == typeof(string) && value is Column)
			{
				// The string form is the column's own ToString, shown as the collapsed property
				// text.
				return value.ToString();
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}

    internal class ColumnStyleConverter : System.ComponentModel.TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance is Column)
            {
                return true;
            }
            return base.GetStandardValuesSupported(context);
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance is Column)
                return true;
            return base.GetStandardValuesExclusive(context);
        }
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance is Column)
            {
                SmartGrid sg = ((Column)context.Instance).Parent;
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                // An empty string is offered as the first choice, then each style of the owning
                // grid by name. Because the values are exclusive, nothing else can be entered.
                list.Add("");

                // A column with no owning grid falls back to the base converter's values.
                if (sg != null)
                {
                    foreach (Style style in sg.Styles)
                    {
                        list.Add(style.Name);
                    }

                    return new StandardValuesCollection(list);
                }
            }

            return base.GetStandardValues(context);
        }
    }
    
    internal class RowConverter: System.ComponentModel.ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, 
			object value, Type destinationType) 
		{
			if (destinationType == typeof(InstanceDescriptor) && value is Row)
			{
				Type type = typeof(Row);
				// Always described through Row's (int, string[]) constructor with Height and
				// StringData. True marks the description as complete, so no other Row properties
				// are written.
				System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[]{typeof(int), typeof(string[])});
				if (ctor != null)
					return new InstanceDescriptor(ctor, new object[]{((Row)value).Height, ((Row)value).StringData}, true);
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Serializes like ColumnConverter, expanding Column values directly and leaving other values
	/// to the base converter.
	/// </summary>
	internal class StyleConverter: System.ComponentModel.ExpandableObjectConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, 
			Attribute[] attributes)
		{
			if (value is Column)
			{
				return TypeDescriptor.GetProperties(value, attributes);
			}
			return base.GetProperties (context, value, attributes);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, 
			object value, Type destinationType) 
		{
			if (destinationType == typeof(InstanceDescriptor) && value != null)
			{
				Type type = value.GetType();
				System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[]{});
				if (ctor != null)
					return new InstanceDescriptor(ctor, new object[]{}, false);
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}

	internal class SmartGridDesigner: System.Windows.Forms.Design.ControlDesigner
	{
		internal class DesignerException: Exception
		{
			internal DesignerException(): base("Designer not found!")
			{}
		}

		/// <summary>
		/// The verb instances are created once, and Verbs wraps them in a new collection on each
		/// read.
		/// </summary>
		private System.ComponentModel.Design.DesignerVerb[] m_verbs;
		/// <summary>
		/// The dialogs are created once and reused each time a verb is invoked.
		/// </summary>
		private OpenFileDialog ofd;
		private SaveFileDialog sfd;

		public SmartGridDesigner()
		{
			m_verbs = new System.ComponentModel.Design.DesignerVerb[2] {
				new System.ComponentModel.Design.DesignerVerb("Load", new EventHandler(OnLoad)),
				new System.ComponentModel.Design.DesignerVerb("Save", new EventHandler(OnSave))
													   };
			ofd = new OpenFileDialog();
			ofd.Filter = "XML files|*.xml|All files|*.*";
			sfd = new SaveFileDialog();
			sfd.Filter = "XML files|*.xml|All files|*.*";
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
		}

		public override System.ComponentModel.Design.DesignerVerbCollection Verbs {
			get {
				return new System.ComponentModel.Design.DesignerVerbCollection(m_verbs);
			}
		}

		protected override void PreFilterProperties(IDictionary properties) 
		{
			base.PreFilterProperties (properties);
		}

		/// <summary>
		/// Loading sits between OnComponentChanging and OnComponentChanged, so the design
		/// environment records the grid as modified and keeps the loaded content. Any exception,
		/// including one from the dialog, is shown through DisplayError instead of propagating.
		/// </summary>
		protected void OnLoad(object sender, EventArgs e)
		{
			try
			{
				if (ofd.ShowDialog() == DialogResult.OK)
				{
					IComponentChangeService ccs = (System.ComponentModel.Design.IComponentChangeService)GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
					if (ccs != null) ccs.OnComponentChanging(Control, null);
					((SmartGrid)Control).LoadXml(ofd.FileName);
					if (ccs != null) ccs.OnComponentChanged(Control, null, null, null);
				}
			}
			catch (Exception ex)
			{
				DisplayError(ex);
			}
		}

		protected void OnSave(object sender, EventArgs e)
		{
			try
			{
				// Saving writes a file without changing the component, so no change notifications
				// are raised.
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					((SmartGrid)Control).SaveXml(sfd.FileName);
				}
			}
			catch (Exception ex)
			{
				DisplayError(ex);
			}
		}

		/// <summary>
		/// The point arrives in screen coordinates. Returning true only over a child ScrollBar lets
		/// the scrollbars work at design time, while other clicks stay with the designer.
		/// </summary>
		protected override bool GetHitTest(System.Drawing.Point point)
		{
			Control obj = Control.GetChildAtPoint(Control.PointToClient(point));
			return obj is ScrollBar;
		}
	}
}
