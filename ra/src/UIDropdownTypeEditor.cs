using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace ra
{
    /// <summary>
    /// Property-grid editor that shows the choices of a RecordsetPropertyDescriptor or a
    /// ContentPropertyDescriptor in an owner-drawn list. For any other descriptor the list is
    /// empty and the value comes back unchanged.
    /// </summary>
    class UIDropdownTypeEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        /// <summary>
        /// Kept so DrawItem can look up items by index. It holds the choices from the latest
        /// EditValue call.
        /// </summary>
        private TypeConverter.StandardValuesCollection _list;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // indicates that this editor shows a dropdown list
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // gets a service from the helper
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // create the listbox we'll show in the dropdown area
            ListBox lb = new ListBox();
            lb.SelectionMode = SelectionMode.One;
            // Owner drawn so MeasureItem can set item heights from the font and DrawItem can add
            // icons and indents.
            lb.DrawMode = DrawMode.OwnerDrawVariable;
            // Any change of selection closes the dropdown, so a single click picks a value.
            lb.SelectedValueChanged += new EventHandler(OnListBoxSelectedValueChanged);
            lb.DrawItem += new DrawItemEventHandler(Lb_DrawItem);
            lb.MeasureItem += new MeasureItemEventHandler(Lb_MeasureItem);
            lb.DisplayMember = "Text";

            // find the list of strings this dropdown will have)
            RecordsetPropertyDescriptor descriptor = context.PropertyDescriptor as RecordsetPropertyDescriptor;
            ContentPropertyDescriptor content = context.PropertyDescriptor as ContentPropertyDescriptor;
            if (descriptor != null || content != null)
            {
                _list = descriptor != null ? descriptor.GetDropdownListChoices(false, false) : content.GetDropdownListChoices(false, false);
                if (_list != null)
                {
                    foreach (object o in _list) // for each item
                    {
                        int i = lb.Items.Add(o);

                        // Matched with Equals, so the current value is preselected only if a
                        // choice compares equal to it.
                        if (o.Equals(value))
                        {
                            lb.SelectedIndex = i; // select it in the dropdown box
                        }
                    }
                }
            }

            // determine the height of the listbox
            lb.Height = Math.Max(24, Math.Min(400, lb.Items.Count * 20));

            //  create the dropdown area for the available values
            _editorService.DropDownControl(lb);

            // return the selected value, or the original one if cancelled
            if(lb.SelectedItem == null)
            {
                return value;
            }
            else
            {
                return lb.SelectedItem;
            }
        }

        // owner draw the dropdown list items with image and indent information
        private void Lb_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // Items are read from _list rather than lb.Items, so the index is checked against
            // _list. An index of -1 means there is no item to draw.
            if(e != null && e.Index != -1 && _list != null && _list.Count > 0 && e.Index < _list.Count)
            {
                object o = _list[e.Index];
                if (o != null)
                {
                    string text = "";
                    Image i = null;
                    Point imageLocation = e.Bounds.Location;

                    // handle TreeListItems
                    if (o is TreeListItem)
                    {
                        TreeListItem item = o as TreeListItem;
                        text = item.Text;
                        i = item.Image;
                        // The indent moves both the icon and the text to the right.
                        imageLocation.X += item.IndentPixels;
                    }
                    // everything else
                    else if (o is string)
                    {
                        text = o.ToString();
                    }

                    Point textLocation = imageLocation;

                    if (i != null)
                    {
                        e.Graphics.DrawImage(i, imageLocation);
                        // Text starts 2 pixels past the image's right edge.
                        textLocation.X += i.Width + 2;
                    }

                    e.Graphics.DrawString(text, e.Font, new SolidBrush(e.ForeColor), textLocation);

                    e.DrawFocusRectangle();
                }
            }
        }

        // caclulate the height of each list item
        private void Lb_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            if (sender is ListBox)
            {
                // The sample holds ascenders, descenders and brackets, so every row gets one
                // height that fits any text in the list font.
                e.ItemHeight = TextRenderer.MeasureText("ABCDabcdgypt(#)", ((ListBox)sender).Font).Height;
            }
        }

        // event indicating an item has been selected from the dropdown list
        private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
        {
            // closes the dropdown area
            _editorService.CloseDropDown();
        }
    }
}
