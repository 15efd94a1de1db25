/*
 * Holds the grid's styles in list order, keeps their names unique and gives unnamed styles a
 * generated name. Add, Insert and the index setter run CheckName before storing. The
 * CollectionBase hooks subscribe each stored style's Changed event, so a change to a held style
 * calls the parent's SetChangeGlobal. Removal, replacement and clearing unsubscribe the style
 * again.
 */
using System;
using System.Collections;

namespace Renvaren.Controls.SmartGrid {
	public class StyleCollection : CollectionBase {
		private SmartGrid Parent;

		internal StyleCollection(SmartGrid parent) {
			Parent = parent;
		}

		/// <summary>
		/// Starts at Count + 1 and counts up until the name is free; with two styles held and a
		/// type named Style, it tries "Style3", then "Style4" if "Style3" is taken.
		/// </summary>
		private string CreateStyleName(Style style) {
			int count = InnerList.Count + 1;
			string name = "";
			do {
				name = style.GetType().Name + count.ToString();
				count++;
			} while (Contains(name));
			return name;
		}

		public bool Contains(string styleName) {
			return IndexOf(styleName) >= 0;
		}

		public int IndexOf(string styleName) {
			int i;
			for (i = InnerList.Count - 1; i >= 0; i --) {
				if (((Style)InnerList[i]).Name == styleName) {
					return i;
				}
			}
			// Reached only when nothing matched, once i has fallen to -1, so a miss returns -1.
			return i;
		}

		public int IndexOf(Style style) {
			return InnerList.IndexOf(style);
		}

		public void Remove(Style style) {
			int index = IndexOf(style);
			if (index >= 0) {
				List.RemoveAt(index);
			}
		}

		public void Remove(string name) {
			int index = IndexOf(name);
			if (index >= 0) {
				List.RemoveAt(index);
			}
		}

		public int Add(Style style) {
			if (style == null) {
				throw new System.NullReferenceException();
			}

			// -1 matches no index, so any held style with the same name is refused.
			CheckName(style, -1);
			return List.Add(style);
		}

		public void Insert(int index, Style style) {
			CheckName(style, -1);
			List.Insert(index, style);
		}

		/// <summary>
		/// Names stay unique: a name already taken is refused unless it is that of the style at
		/// index, which is being replaced. Only an empty name gets a generated one.
		/// </summary>
		private void CheckName(Style style, int index) {
			int same = IndexOf(style.Name);
			if (same >= 0 && same != index) {
				throw new System.ArgumentException("Duplicate style name: " + style.Name);
			}
			if (style.Name == "") {
				style.Name = CreateStyleName(style);
			}
		}

		public Style this[int index] {
			get { return (Style)InnerList[index]; }
			// Goes through List, so OnSetComplete moves the Changed subscription to the new
			// style. Its name may only be that of the style it replaces.
			set {
				CheckName(value, index);
				List[index] = value;
			}
		}

		public Style this[string name] {
			get {
				int index = IndexOf(name);
				if(index >= 0){
					return (Style)InnerList[index];
				}
				return null;
			}
		}

		/// <summary>
		/// Runs before the list is emptied, so each style is unsubscribed while still reachable;
		/// otherwise cleared styles would keep calling SetChangeGlobal.
		/// </summary>
		protected override void OnClear() {
			foreach (Style style in InnerList) {
				style.Changed -= new EventHandler(OnStyleChanged);
			}
			base.OnClear();
		}

		/// <summary>
		/// Subscribes only after the insert has succeeded, pairing with OnRemove and OnSetComplete
		/// so that only held styles stay subscribed.
		/// </summary>
		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete (index, value);
			((Style)value).Changed += new EventHandler(OnStyleChanged);
		}

		protected override void OnRemove(int index, object value) {
			((Style)value).Changed -= new EventHandler(OnStyleChanged);
			base.OnRemove(index, value);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue) {
			((Style)oldValue).Changed -= new EventHandler(OnStyleChanged);
			base.OnSetComplete(index, oldValue, newValue);
			((Style)newValue).Changed += new EventHandler(OnStyleChanged);
		}

		private void OnStyleChanged(object sender, EventArgs e) {
			// With no parent, style changes are ignored.
			if (Parent != null) {
				Parent.SetChangeGlobal();
			}
		}
	}
}
