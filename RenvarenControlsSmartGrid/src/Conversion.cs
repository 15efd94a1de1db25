using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>
	/// Turns property values into strings and back for the XML layout. Image lists are written by
	/// the name of their site, and looked up by that name in the site's container.
	/// </summary>
	internal class Conversion
	{
		ISite m_site;
		ArrayList m_imageLists = new ArrayList();

		public Conversion(ISite site)
		{
			m_site = site;
		}

		/// <summary>
		/// Each sited ImageList met by Serialize, once.
		/// </summary>
		public ArrayList ImageLists
		{
			get { return m_imageLists; }
		}

		public string Serialize(object value)
		{
			if (value == null)
				return "";

			ImageList imageList = value as ImageList;
			if (imageList != null)
			{
				if (imageList.Site == null)
					return "";
				if (!m_imageLists.Contains(imageList))
					m_imageLists.Add(imageList);
				return imageList.Site.Name;
			}

			return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
		}

		public ImageList GetImageList(string name)
		{
			if (m_site == null || m_site.Container == null)
				return null;
			return m_site.Container.Components[name] as ImageList;
		}

		/// <summary>
		/// Strings are set as they are, since the style name converter of Column cannot convert
		/// from a string.
		/// </summary>
		public void SetProperty(object target, string name, string value)
		{
			PropertyDescriptor pd = TypeDescriptor.GetProperties(target)[name];
			if (pd == null || pd.IsReadOnly)
				return;

			if (pd.PropertyType == typeof(string))
				pd.SetValue(target, value);
			else if (pd.PropertyType == typeof(ImageList))
				pd.SetValue(target, GetImageList(value));
			else
				pd.SetValue(target, TypeDescriptor.GetConverter(pd.PropertyType).ConvertFromInvariantString(value));
		}

		public static Size SizeFromString(string value)
		{
			return (Size)new SizeConverter().ConvertFromInvariantString(value);
		}
	}
}
