// Stand-in for the DockPanelSuite VS2015 theme package: VS2015BlueTheme, the theme st sets on its
// DockPanel before any pane shows. It takes DockPanelSuite's own default factories and adds a pane
// strip that draws each pane's tabs (VS2015DockPaneStrip) and a tool window caption (VS2015DockPaneCaption),
// so views can be told apart, switched and closed, and
// keeps the auto-hide strip behind the docked windows (VS2015AutoHideStripFactory).
using System;
using System.Reflection;
using WeifenLuo.WinFormsUI.ThemeVS2015;

namespace WeifenLuo.WinFormsUI.Docking
{
	public class VS2015BlueTheme : ThemeBase
	{
		public VS2015BlueTheme()
		{
			// DockPanelSuite's own fallback theme (internal class DefaultTheme) holds a factory for every part.
			Type defaultType = typeof(ThemeBase).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme", true);
			ThemeBase defaults = (ThemeBase)Activator.CreateInstance(defaultType, true);
			foreach (PropertyInfo p in typeof(DockPanelExtender).GetProperties())
			{
				object factory = p.CanWrite ? p.GetValue(defaults.Extender, null) : null;
				if (factory != null && p.GetValue(Extender, null) == null)
					p.SetValue(Extender, factory, null);
			}
			Extender.DockPaneStripFactory = new VS2015DockPaneStripFactory();
			Extender.DockPaneCaptionFactory = new VS2015DockPaneCaptionFactory();
			Extender.AutoHideStripFactory = new VS2015AutoHideStripFactory(Extender.AutoHideStripFactory);
		}
	}
}
