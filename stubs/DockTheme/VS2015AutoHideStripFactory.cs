// Stand-in for the DockPanelSuite VS2015 theme package: the auto-hide strip. It is DockPanelSuite's
// own default strip, kept at the back of the DockPanel's controls: the strip covers the whole panel
// and relies on its Region to show only the edges, which Mono does not honour, so in front it would
// hide the windows docked left, right, top and bottom.
using WeifenLuo.WinFormsUI.Docking;

namespace WeifenLuo.WinFormsUI.ThemeVS2015
{
	public class VS2015AutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
	{
		private readonly DockPanelExtender.IAutoHideStripFactory inner;

		public VS2015AutoHideStripFactory(DockPanelExtender.IAutoHideStripFactory inner) { this.inner = inner; }

		public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
		{
			AutoHideStripBase strip = inner.CreateAutoHideStrip(panel);
			panel.Layout += (s, e) =>
			{
				if (strip.Parent == panel && panel.Controls.GetChildIndex(strip) != panel.Controls.Count - 1)
					strip.SendToBack();
			};
			return strip;
		}
	}
}
