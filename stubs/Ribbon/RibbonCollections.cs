// Stand-in for the ribbon control library: the collections of tabs, panels and items.
// Each one records the owner of what is added and repaints the ribbon on a change.
using System.Collections.ObjectModel;

namespace System.Windows.Forms.Classes.Collections
{
	public class RibbonTabCollection : Collection<RibbonTab>
	{
		private readonly Ribbon owner;
		internal RibbonTabCollection(Ribbon owner) { this.owner = owner; }

		public void AddRange(RibbonTab[] tabs) { foreach (RibbonTab t in tabs) Add(t); }

		protected override void InsertItem(int index, RibbonTab item)
		{
			item.Owner = owner;
			base.InsertItem(index, item);
			if (owner.ActiveTab == null) owner.ActiveTab = item;
			owner.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			RibbonTab tab = this[index];
			base.RemoveItem(index);
			if (owner.ActiveTab == tab) owner.ActiveTab = Count > 0 ? this[0] : null;
			tab.Owner = null;
			owner.Invalidate();
		}

		protected override void ClearItems()
		{
			foreach (RibbonTab t in this) t.Owner = null;
			base.ClearItems();
			owner.ActiveTab = null;
			owner.Invalidate();
		}

		protected override void SetItem(int index, RibbonTab item)
		{
			item.Owner = owner;
			base.SetItem(index, item);
			owner.Invalidate();
		}
	}

	public class RibbonPanelCollection : Collection<RibbonPanel>
	{
		private readonly RibbonTab owner;
		internal RibbonPanelCollection(RibbonTab owner) { this.owner = owner; }

		public void AddRange(RibbonPanel[] panels) { foreach (RibbonPanel p in panels) Add(p); }

		protected override void InsertItem(int index, RibbonPanel item)
		{
			item.OwnerTab = owner;
			base.InsertItem(index, item);
			owner.Owner?.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			this[index].OwnerTab = null;
			base.RemoveItem(index);
			owner.Owner?.Invalidate();
		}

		protected override void ClearItems()
		{
			foreach (RibbonPanel p in this) p.OwnerTab = null;
			base.ClearItems();
			owner.Owner?.Invalidate();
		}

		protected override void SetItem(int index, RibbonPanel item)
		{
			item.OwnerTab = owner;
			base.SetItem(index, item);
			owner.Owner?.Invalidate();
		}
	}

	/// <summary>Items of a panel, of a drop-down, of the orb menu or of the quick access toolbar.</summary>
	public class RibbonItemCollection : Collection<RibbonItem>
	{
		private readonly object owner;
		internal RibbonItemCollection(object owner) { this.owner = owner; }

		public void AddRange(RibbonItem[] items) { foreach (RibbonItem i in items) Add(i); }

		private void Repaint()
		{
			Ribbon r = owner is RibbonPanel p ? p.Owner : owner is RibbonItem i ? i.Owner
				: owner is RibbonOrbDropDown o ? o.Ribbon : (owner as RibbonQuickAccessToolbar)?.Ribbon;
			r?.Invalidate();
		}

		protected override void InsertItem(int index, RibbonItem item)
		{
			item.Container = owner;
			base.InsertItem(index, item);
			Repaint();
		}

		protected override void RemoveItem(int index)
		{
			RibbonItem item = this[index];
			base.RemoveItem(index);
			item.Container = null;
			item.Bounds = Drawing.Rectangle.Empty;
			Repaint();
		}

		protected override void ClearItems()
		{
			foreach (RibbonItem i in this) { i.Container = null; i.Bounds = Drawing.Rectangle.Empty; }
			base.ClearItems();
			Repaint();
		}

		protected override void SetItem(int index, RibbonItem item)
		{
			item.Container = owner;
			base.SetItem(index, item);
			Repaint();
		}
	}
}
