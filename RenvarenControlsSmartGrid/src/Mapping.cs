/*
 * Maps column names to ordinal positions and back, built from a property descriptor collection, a
 * name array or a data record's fields. Each constructor fills a name array and a name-to-index
 * hashtable together, so GetOrdinal and GetName agree. The static Empty instance leaves both null,
 * so FieldCount gives 0, GetOrdinal -1, GetName null and Names an empty array.
 * GetPropertyDescriptors returns the given descriptors or lazily builds index-based ones, which
 * Row uses to read and write list items by name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace Renvaren.Controls.SmartGrid
{
	public class Mapping
	{
		/// <summary>
		/// Shared instance with null tables, so FieldCount, GetOrdinal, GetName and Names report no
		/// fields instead of throwing.
		/// </summary>
		private static Mapping s_Empty		= new Mapping();

		public static Mapping Empty
		{
			get { return s_Empty; }
		}

		string[] m_names;
		Hashtable m_htMap;
		/// <summary>
		/// Descriptor cache: set directly by the descriptor constructor, otherwise built on the
		/// first GetPropertyDescriptors call and reused after that.
		/// </summary>
		PropertyDescriptorCollection m_cache = null;

		// Dummy constructor for Empty mapping
		protected Mapping()
		{
			m_htMap = null;
			m_names = null;
		}
		// Mapping using property descriptors
		internal Mapping(PropertyDescriptorCollection pdc)
		{
			m_cache = pdc;
			int n = m_cache.Count;
			m_names = new string[n];
			m_htMap = new Hashtable(n);
			for (int i=0; i<n; i++)
			{
				try
				{
					m_names[i] = m_cache[i].Name;
					// Hashtable.Add rejects a name already present, so two descriptors with the
					// same name end up in the ArgumentException below.
					m_htMap.Add(m_names[i], i);
				}
				catch(Exception ex)
				{
					throw new ArgumentException("Ambigous column name: "+m_names[i], ex);
				}
			}
		}
		// Mapping using column name list
		public Mapping(string[] names)
		{
			m_htMap = new Hashtable(names.Length);
			// The caller's array is stored as is, not copied, so later edits to it change GetName
			// results but not the ordinals already in the table.
			m_names = names;
			for (int i=0; i<m_names.Length; i++)
			{
				try
				{
					m_htMap.Add(m_names[i], i);
				}
				catch(Exception ex)
				{
					throw new ArgumentException("Ambigous column name: "+m_names[i], ex);
				}
			}
		}
		// Mapping using data reader
		public Mapping(IDataRecord reader)
		{
			int n = reader.FieldCount;
			m_htMap = new Hashtable(n);
			m_names = new string[n];
			for (int i=0; i<n; ++i)
			{
				string name = reader.GetName(i);
				m_names[i] = name;

				try
				{
					m_htMap.Add(name, i);
				}
				catch(Exception ex)
				{
					throw new ArgumentException("Ambigous column name: "+name, ex);
				}
			}
		}

		public virtual int FieldCount
		{
			get { return m_names != null? m_names.Length: 0; }
		}

		public virtual int GetOrdinal(string name)
		{
			if (m_htMap != null)
			{
                // A missing name gives null from the Hashtable indexer, which falls through to -1
                // below.
                object oi = m_htMap[name];
				if (oi != null)
					return (int) oi;
			}
			return -1;
		}

		public virtual string GetName(int i)
		{
			if (m_names != null && 0 <= i && i < m_names.Length)
				return m_names[i];
			return null;
		}

		public virtual string this[int i]
		{
			get { return m_names[i]; }
		}

		public virtual string[] Names
		{
			get
			{
				// Returns a fresh copy, so callers cannot alter the mapping's own names; Empty
				// gives a zero-length array.
				string[] names = new string[FieldCount];
				if (m_names != null)
					m_names.CopyTo(names, 0);
				return  names;				
			}
		}

		internal virtual PropertyDescriptorCollection GetPropertyDescriptors()
		{
			if (m_cache == null)
			{
				PropertyDescriptor [] pds = new PropertyDescriptor[m_names.Length];
				for (int i=0; i<m_names.Length; i++)
					pds[i] = new RowDescriptor(m_names[i], this.GetOrdinal(m_names[i]));
				m_cache = new PropertyDescriptorCollection(pds);
			}
			return m_cache;
		}
		#region RowDescriptor private class

		/// <summary>
		/// Property descriptor that reads and writes one fixed index of an IList component, so
		/// name-based lookup works on positional row data; values are typed as object and never
		/// marked for serialization.
		/// </summary>
		class RowDescriptor : PropertyDescriptor
		{
			int m_ix;

			public RowDescriptor(string name, int ix) : base(name, null)
			{
				m_ix = ix;
			}

			public override bool CanResetValue(object component)
			{
				return (component is IList);
			}

			public override void ResetValue(object component)
			{
				((IList)component)[m_ix] = null;
			}

			public override Type ComponentType
			{
				get { return typeof(IList); }
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override Type PropertyType
			{
				get { return typeof(object); }
			}

			public override object GetValue(object component)
			{
				return ((IList)component)[m_ix];
			}

			public override void SetValue(object component, object value)
			{
				((IList)component)[m_ix] = value;
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
		#endregion
	}
}
