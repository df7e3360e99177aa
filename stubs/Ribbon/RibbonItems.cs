// Stand-in for the ribbon control library: the tabs, panels and items st.exe builds its ribbon from.
// Only the members st calls, written from its callers.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Classes.Collections;

namespace System.Windows.Forms
{
	public enum RibbonElementSizeMode { None, DropDown, Overflow, Compact, Medium, Large }
	public enum RibbonArrowDirection { Up, Down, Right, Left }
	public enum RibbonButtonStyle { Normal, DropDown, SplitDropDown, DropDownListItem }
	public enum RibbonOrbStyle { Office_2007, Office_2010, Office_2013 }
	public enum RibbonPanelFlowDirection { Left, Right, Bottom }

	public class RibbonItemEventArgs : EventArgs
	{
		public RibbonItemEventArgs(RibbonItem item) { Item = item; }
		public RibbonItem Item { get; }
	}

	/// <summary>A tab: its text on the tab strip and the panels shown while it is active.</summary>
	public class RibbonTab : Component
	{
		private string text;
		public RibbonTab() { Panels = new RibbonPanelCollection(this); }
		public RibbonTab(string text) : this() { this.text = text; }
		public string Name { get; set; }
		public string Text { get { return text; } set { text = value; Owner?.Invalidate(); } }
		public RibbonPanelCollection Panels { get; }
		public Ribbon Owner { get; internal set; }
		public bool Active => Owner != null && Owner.ActiveTab == this;
		public Rectangle Bounds { get; internal set; }
		public object Tag { get; set; }
		public event EventHandler ActiveChanged;
		internal void OnActiveChanged() { ActiveChanged?.Invoke(this, EventArgs.Empty); }
	}

	/// <summary>A group of items on a tab, with its caption drawn under them.</summary>
	public class RibbonPanel : Component
	{
		private string text;
		public RibbonPanel() { Items = new RibbonItemCollection(this); }
		public RibbonPanel(string text) : this() { this.text = text; }
		public string Name { get; set; }
		public string Text { get { return text; } set { text = value; Owner?.Invalidate(); } }
		public RibbonItemCollection Items { get; }
		public RibbonTab OwnerTab { get; internal set; }
		public Ribbon Owner => OwnerTab?.Owner;
		public bool ButtonMoreVisible { get; set; } = true;
		public bool ButtonMoreEnabled { get; set; } = true;
		public RibbonPanelFlowDirection FlowsTo { get; set; } = RibbonPanelFlowDirection.Bottom;
		public Rectangle Bounds { get; internal set; }
		public object Tag { get; set; }
	}

	/// <summary>Base of everything that sits in a panel, a drop-down or the orb menu.</summary>
	public abstract class RibbonItem : Component
	{
		private string text;
		private Image image, smallImage, largeImage;
		private bool isChecked, enabled = true, visible = true;

		public string Name { get; set; }
		public string Text { get { return text; } set { text = value; Changed(); } }
		public string ToolTip { get; set; }
		public string AltKey { get; set; }
		public object Tag { get; set; }
		public string Value { get; set; }
		public Image Image { get { return image; } set { image = value; Changed(); } }
		public Image SmallImage { get { return smallImage; } set { smallImage = value; Changed(); } }
		public Image LargeImage { get { return largeImage; } set { largeImage = value; Changed(); } }
		public virtual bool Checked { get { return isChecked; } set { isChecked = value; Changed(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
		public bool Visible { get { return visible; } set { visible = value; Changed(); } }
		public Size MinimumSize { get; set; }
		public Size MaximumSize { get; set; }
		public RibbonElementSizeMode MinSizeMode { get; set; }
		public RibbonElementSizeMode MaxSizeMode { get; set; }
		/// <summary>Where the item was last drawn, in ribbon coordinates (empty until then).</summary>
		public Rectangle Bounds { get; internal set; }

		/// <summary>The panel, item, orb menu or toolbar whose collection holds this item.</summary>
		internal object Container;
		public RibbonPanel OwnerPanel => Container as RibbonPanel ?? (Container as RibbonItem)?.OwnerPanel;
		public RibbonTab OwnerTab => OwnerPanel?.OwnerTab;
		public Ribbon Owner
		{
			get
			{
				if (Container is RibbonPanel p) return p.Owner;
				if (Container is RibbonItem i) return i.Owner;
				if (Container is RibbonOrbDropDown o) return o.Ribbon;
				if (Container is RibbonQuickAccessToolbar q) return q.Ribbon;
				return null;
			}
		}

		public event EventHandler Click;
		public virtual void PerformClick() { if (Enabled) OnClick(EventArgs.Empty); }
		protected virtual void OnClick(EventArgs e) { Click?.Invoke(this, e); }
		protected void Changed() { Owner?.Invalidate(); }

		/// <summary>The image drawn for the item: the first of Image, LargeImage, SmallImage set.</summary>
		internal Image DrawImage => image ?? largeImage ?? smallImage;
	}

	/// <summary>A button; with drop-down items it opens them as a menu.</summary>
	public class RibbonButton : RibbonItem
	{
		public RibbonButton() { DropDownItems = new RibbonItemCollection(this); }
		public RibbonButton(string text) : this() { Text = text; }
		public RibbonButton(Image smallImage) : this() { SmallImage = smallImage; }
		public RibbonItemCollection DropDownItems { get; }
		public RibbonButtonStyle Style { get; set; }
		public RibbonArrowDirection DropDownArrowDirection { get; set; } = RibbonArrowDirection.Down;
		/// <summary>True when a click opens the drop-down rather than raising Click.</summary>
		internal bool OpensDropDown => DropDownItems.Count > 0 && Style != RibbonButtonStyle.SplitDropDown;
	}

	/// <summary>An entry of the orb (FILE) menu.</summary>
	public class RibbonOrbMenuItem : RibbonButton
	{
		public RibbonOrbMenuItem() { }
		public RibbonOrbMenuItem(string text) : base(text) { }
	}

	/// <summary>A menu entry with a second line of description.</summary>
	public class RibbonDescriptionMenuItem : RibbonButton
	{
		public RibbonDescriptionMenuItem() { }
		public RibbonDescriptionMenuItem(string text) : base(text) { }
		public string Description { get; set; }
		public Rectangle DescriptionBounds { get; set; }
	}

	/// <summary>A line between items; with Text it is drawn as a heading.</summary>
	public class RibbonSeparator : RibbonItem
	{
		public RibbonSeparator() { }
		public RibbonSeparator(string text) { Text = text; }
	}

	public class RibbonLabel : RibbonItem
	{
	}

	public class RibbonCheckBox : RibbonItem
	{
		public override bool Checked
		{
			get { return base.Checked; }
			set
			{
				if (value == base.Checked) return;
				base.Checked = value;
				CheckBoxCheckChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler CheckBoxCheckChanged;
		protected override void OnClick(EventArgs e) { Checked = !Checked; base.OnClick(e); }
	}

	/// <summary>A caption and an editable text.</summary>
	public class RibbonTextBox : RibbonItem
	{
		private string textBoxText = "";
		public string TextBoxText
		{
			get { return textBoxText; }
			set
			{
				if (value == textBoxText) return;
				textBoxText = value;
				TextBoxTextChanged?.Invoke(this, EventArgs.Empty);
				Changed();
			}
		}
		public int LabelWidth { get; set; }
		public int TextBoxWidth { get; set; } = 100;
		public event EventHandler TextBoxTextChanged;
	}

	/// <summary>A text box with up and down buttons; the caller changes the text on each press.</summary>
	public class RibbonUpDown : RibbonTextBox
	{
		public event MouseEventHandler UpButtonClicked;
		public event MouseEventHandler DownButtonClicked;
		public void OnUpButtonClicked(MouseEventArgs e) { UpButtonClicked?.Invoke(this, e); }
		public void OnDownButtonClicked(MouseEventArgs e) { DownButtonClicked?.Invoke(this, e); }
	}

	/// <summary>A text box whose drop-down lists items to choose from.</summary>
	public class RibbonComboBox : RibbonTextBox
	{
		public delegate void RibbonItemEventHandler(object sender, RibbonItemEventArgs e);

		private RibbonItem selectedItem;
		public RibbonComboBox() { DropDownItems = new RibbonItemCollection(this); }
		public RibbonItemCollection DropDownItems { get; }
		public RibbonItem SelectedItem
		{
			get { return selectedItem; }
			set { selectedItem = value; TextBoxText = value?.Text ?? ""; }
		}
		public int SelectedIndex
		{
			get { return selectedItem == null ? -1 : DropDownItems.IndexOf(selectedItem); }
			set { SelectedItem = value >= 0 && value < DropDownItems.Count ? DropDownItems[value] : null; }
		}
		public event RibbonItemEventHandler DropDownItemClicked;
		/// <summary>Selects the item and raises DropDownItemClicked, as a pick from the list does.</summary>
		public void OnDropDownItemClicked(RibbonItem item)
		{
			SelectedItem = item;
			DropDownItemClicked?.Invoke(this, new RibbonItemEventArgs(item));
		}
	}

	/// <summary>The menu the orb button opens.</summary>
	public class RibbonOrbDropDown
	{
		internal RibbonOrbDropDown(Ribbon ribbon) { Ribbon = ribbon; MenuItems = new RibbonItemCollection(this); }
		public Ribbon Ribbon { get; }
		public RibbonItemCollection MenuItems { get; }
		public int BorderRoundness { get; set; }
		public Point Location { get; set; }
		public Size Size { get; set; }
		public string Name { get; set; }
		public int TabIndex { get; set; }
	}

	/// <summary>The small toolbar of the caption bar (kept, not drawn: st hides the caption bar).</summary>
	public class RibbonQuickAccessToolbar
	{
		internal RibbonQuickAccessToolbar(Ribbon ribbon) { Ribbon = ribbon; Items = new RibbonItemCollection(this); }
		public Ribbon Ribbon { get; }
		public RibbonItemCollection Items { get; }
	}
}
