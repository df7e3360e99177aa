using System;
using System.Collections.Generic;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// The Settings pane: the active view's settings (its display options' settings properties)
    /// in a property grid. A change is written through the descriptors to the display options,
    /// which rebuild their view themselves.
    /// </summary>
    public class FormViewSettings : BaseDockContent
    {
        private PropertyGrid propertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, PropertySort = PropertySort.Categorized };
        private BaseDockContent DockContent;

        public FormViewSettings(Form1 parent)
        {
            Form1 = parent;
            Controls.Add(propertyGrid1);
            FormClosed += (s, e) => { if (Form1 != null && Form1.FormViewSettings == this) Form1.FormViewSettings = null; };
        }

        public void RefreshDockContent(BaseDockContent ActiveDockContent)
        {
            // Settings panes of their own (properties, notes, settings) leave the shown view alone.
            if (ActiveDockContent == null || ActiveDockContent == this || ActiveDockContent is FormViewProperties || ActiveDockContent is FormViewNotes)
                return;
            DockContent = ActiveDockContent;
            List<ContentPropertyDescriptor> Descriptors = DockContent.GetSettingsPropertyDescriptors();
            propertyGrid1.SelectedObject = (Descriptors != null) ? new ContentPropertyListWrapper(Descriptors) : null;
        }

        public override string GetXmlPersistType()
        {
            // Names the pane in the saved dock layout.
            return "FormViewSettings";
        }
    }
}
