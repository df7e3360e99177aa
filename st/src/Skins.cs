/*
 * Finds CSS skin files in three folders and applies their custom properties to a form, its child
 * controls and grids, and, by reflection, to a ribbon object and a dock panel object.
 * ApplyStartupSkin reads the saved skin name, LoadSkinByName resolves it to a file through
 * EnumerateSkins, and ApplySkin pushes colours and a base font down the control tree. The first
 * time a control or grid is skinned, its colours and fonts are recorded in weak tables, so a later
 * skin that leaves a property unset puts the original back. Ribbon and dock members are matched by
 * substrings of their names, and missing text and border colours are derived from luminance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using DataGridView = System.Windows.Forms.DataGridView;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;

namespace st
{
	public static class Skins
	{
		private const string SKINS_FOLDER_NAME = "Skins";
		/// <summary>
		/// Registry key and value that hold the active skin name, read by GetActiveSkinName and
		/// written by SetActiveSkinName.
		/// </summary>
		private const string RK_SKINS = "FenmeNex\\Prefs\\Skins";
		private const string RV_ACTIVE_SKIN = "Active Skin";

		/// <summary>
		/// Form font captured on the first ApplySkin call and never replaced, so every later skin
		/// sizes from it rather than from a font an earlier skin already changed.
		/// </summary>
		private static Font OriginalBaseFont;

		// Per-skin base font size overrides. Keyed by skin name (case
		// insensitive). A skin listed here wins over any --st-font-size-base
		// declared in its CSS, so the override is honored even if the CSS
		// value is missing or parses to something unexpected.
		private static readonly Dictionary<string, float> FontSizeOverridesBySkinName = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase)
		{
			{ "st-compact", 7.5f },
		};

		/// <summary>
		/// Assigned before applying starts, so it names the skin even when applying fails partway.
		/// </summary>
		public static Skin CurrentSkin { get; private set; }
		/// <summary>
		/// Left unchanged when the ribbon has no Theme or RendererColorTable, and null when the
		/// skin defines neither --st-dock-border nor --st-bg-ribbon.
		/// </summary>
		public static Color? RibbonAccentBorderColor { get; private set; }

		// For each themed control, what BackColor, ForeColor + Font were
		// before the skin got here - written once per control, read
		// every time we apply, so a skin that leaves a colour unset
		// puts the original back. ConditionalWeakTable keeps the
		// applier from holding a control alive after the window
		// goes.
		private class ControlOriginalColors
		{
			public Color BackColor;
			public Color ForeColor;
			public Font Font;
		}
		/// <summary>
		/// GetValue creates an entry only the first time it sees a control, so the recorded values
		/// are always the ones from before any skin was applied.
		/// </summary>
		private static readonly ConditionalWeakTable<Control, ControlOriginalColors> ControlOriginalColorsTable = new ConditionalWeakTable<Control, ControlOriginalColors>();

		// Same story for grids: a bunch of the grid state lives in
		// DefaultCellStyle, ColumnHeadersDefaultCellStyle, etc, so
		// those originals are kept separately.
		private class GridOriginalStyle
		{
			public Font DefaultFont;
			public Font HeaderFont;
			public Color BackColor, ForeColor, HeaderBackColor, HeaderForeColor, AltBackColor, GridColor, SelectionBackColor, SelectionForeColor;
		}
		private static readonly ConditionalWeakTable<DataGridView, GridOriginalStyle> GridOriginalStyleTable = new ConditionalWeakTable<DataGridView, GridOriginalStyle>();

		public static string GetExeSkinsDirectory()
		{
			return Path.Combine(Application.StartupPath, SKINS_FOLDER_NAME);
		}

		public static string GetUserDocumentsSkinsDirectory()
		{
			return Path.Combine(cysafen.Globals.GetUserDocumentsStDirectory(false), SKINS_FOLDER_NAME);
		}

		public static string GetPublicDocumentsSkinsDirectory()
		{
			return Path.Combine(cysafen.Globals.GetPublicDocumentsStDirectory(false), SKINS_FOLDER_NAME);
		}

		/// <summary>
		/// Searches the executable's folder, then user Documents, then public Documents, and sorts
		/// each folder by path. The first file found for a name wins, compared case-insensitively,
		/// so an st-dark.css next to the executable hides one with the same name in Documents.
		/// Folders that do not exist are skipped.
		/// </summary>
		public static List<SkinInfo> EnumerateSkins()
		{
			List<SkinInfo> lSkins = new List<SkinInfo>();
			HashSet<string> lSeenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			string[] aDirs = new string[] { GetExeSkinsDirectory(), GetUserDocumentsSkinsDirectory(), GetPublicDocumentsSkinsDirectory() };
			foreach (string sDir in aDirs)
			{
				if (!Directory.Exists(sDir)) continue;
				string[] aFiles = Directory.GetFiles(sDir, "*.css", SearchOption.TopDirectoryOnly);
				foreach (string sFile in aFiles.OrderBy(f => f))
				{
					string sName = Path.GetFileNameWithoutExtension(sFile);
					if (lSeenNames.Add(sName))
						lSkins.Add(new SkinInfo { Name = sName, FilePathname = sFile });
				}
			}
			return lSkins;
		}

		/// <summary>
		/// Errors from reading the file are not caught here; ApplyStartupSkin catches them. The
		/// skin's Name is the file name without its extension.
		/// </summary>
		public static Skin LoadSkin(string sPathname)
		{
			string sCss = File.ReadAllText(sPathname);
			return new Skin
			{
				Name = Path.GetFileNameWithoutExtension(sPathname),
				FilePathname = sPathname,
				StyleSheet = CssParser.Parse(sCss)
			};
		}

		public static Skin LoadSkinByName(string sName)
		{
			// Returns null when no enumerated file matches the name.
			SkinInfo oInfo = EnumerateSkins().FirstOrDefault(s => string.Compare(s.Name, sName, StringComparison.OrdinalIgnoreCase) == 0);
			return oInfo != null ? LoadSkin(oInfo.FilePathname) : null;
		}

		/// <summary>
		/// Each swatch colour comes from the skin's CSS variable when it parses, otherwise from the
		/// default SkinSwatchColors gives for the skin's name.
		/// </summary>
		public static SkinSwatchEntry GetPreviewColors(Skin skin)
		{
			SkinSwatchEntry d = SkinSwatchColors.GetColors(skin.Name);
			return new SkinSwatchEntry(
				skin.Name,
				TryGetCustomColor(skin, "--st-bg-ribbon") ?? d.RibbonColor,
				TryGetCustomColor(skin, "--st-bg-body") ?? d.BodyColor,
				TryGetCustomColor(skin, "--st-accent") ?? d.AccentColor);
		}

		/// <summary>
		/// Example: "st-country_roads" loses its prefix, becomes "country roads" and then "Country
		/// Roads". Lowercasing first matters because ToTitleCase leaves all-caps words alone, so
		/// "ST-DARK" becomes "Dark". Null or empty input is returned unchanged.
		/// </summary>
		public static string GetNiceName(string sFileName)
		{
			if (string.IsNullOrEmpty(sFileName)) return sFileName;
			string s = sFileName;
			if (s.StartsWith("st-", StringComparison.OrdinalIgnoreCase))
				s = s.Substring(3);
			s = s.Replace('-', ' ').Replace('_', ' ');
			return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLowerInvariant());
		}

		public static string GetActiveSkinName()
		{
			return Globals.GetRegKey(RK_SKINS, RV_ACTIVE_SKIN);
		}

		public static void SetActiveSkinName(string sName)
		{
			// Null is stored as an empty string, which ApplyStartupSkin treats as no skin.
			Globals.SetRegKey(RK_SKINS, RV_ACTIVE_SKIN, sName ?? "");
		}

		public static void ApplyStartupSkin(Form MainForm, object Ribbon, object DockPanel)
		{
			string sName = GetActiveSkinName();
			// No saved name means the default theme stays.
			if (string.IsNullOrEmpty(sName)) return;
			// Exceptions from loading are swallowed here. ApplySkin handles its own failures by
			// showing a toast.
			try
			{
				Skin skin = LoadSkinByName(sName);
				if (skin != null) ApplySkin(skin, MainForm, Ribbon, DockPanel);
			}
			catch
			{
				// Skin threw during load or apply. The app still runs
				// with the default theme, so don't crash.
			}
		}

		public static void ApplySkin(Skin skin, Form MainForm, object Ribbon, object DockPanel)
		{
			if (skin == null) return;
			CurrentSkin = skin;
			try
			{
				// Only the first call captures the font, which is before any skin has changed it.
				if (OriginalBaseFont == null) OriginalBaseFont = MainForm.Font;

				Color? oBodyBack = TryGetCustomColor(skin, "--st-bg-body");
				Color? oBodyFore = TryGetCustomColor(skin, "--st-text-body");
				Font oBaseFont = ResolveBaseFont(skin, OriginalBaseFont);

				ApplyToControlTree(MainForm, skin, oBodyBack, oBodyFore, oBaseFont);

				if (Ribbon != null) ApplyToRibbon(Ribbon, skin);
				if (DockPanel != null) ApplyToDockPanel(DockPanel, skin);

				// Passing true repaints child controls too.
				MainForm.Invalidate(true);
			}
			catch (Exception ex)
			{
				StToaster.ShowError("Skin error", "Failed to apply skin \"" + skin.Name + "\": " + ex.Message, -1);
			}
		}

		/// <summary>
		/// The override dictionary is checked before the CSS, so st-compact always gets 7.5 points.
		/// Without an override, --st-font-size-base is parsed as points. Null means keep the
		/// original size.
		/// </summary>
		private static float? GetEffectiveFontSizeBase(Skin skin)
		{
			float fOverride;
			if (FontSizeOverridesBySkinName.TryGetValue(skin.Name, out fOverride))
				return fOverride;
			string sCustom = skin.StyleSheet.GetCustomProperty("--st-font-size-base");
			float fParsed;
			if (sCustom != null && CssValueParser.TryParseSizeInPoints(sCustom, out fParsed))
				return fParsed;
			return null;
		}

		/// <summary>
		/// Returns the very same Font instance when the skin sets neither size nor weight, and
		/// ApplyGenericColors relies on that reference check. A weight sets or clears only the Bold
		/// bit, so italic and other styles survive. If the Font constructor throws, for example for
		/// a zero or negative size, the form font is used instead.
		/// </summary>
		private static Font ResolveBaseFont(Skin skin, Font fFormFont)
		{
			float fSize = fFormFont.SizeInPoints;
			bool bChanged = false;
			float? fOverride = GetEffectiveFontSizeBase(skin);
			if (fOverride != null)
			{
				fSize = fOverride.Value;
				bChanged = true;
			}
			FontStyle fStyle = fFormFont.Style;
			string sWeight = skin.StyleSheet.GetCustomProperty("--st-font-weight");
			if (sWeight != null)
			{
				fStyle = CssValueParser.IsBoldWeight(sWeight)
					? fStyle | FontStyle.Bold
					: fStyle & ~FontStyle.Bold;
				bChanged = true;
			}
			if (!bChanged) return fFormFont;
			try
			{
				return new Font(fFormFont.FontFamily, fSize, fStyle);
			}
			catch
			{
				return fFormFont;
			}
		}

		private static void ApplyToControlTree(Control Root, Skin skin, Color? BodyBack, Color? BodyFore, Font BaseFont)
		{
			if (Root == null) return;
			// Tagging a control "no-skin" leaves it and its whole subtree untouched.
			if ((Root.Tag as string) == "no-skin") return;

			// Children come first: one that takes its colours from its parent is recorded with
			// them before the parent is skinned, so a later skin without colours restores them.
			foreach (Control child in Root.Controls)
				ApplyToControlTree(child, skin, BodyBack, BodyFore, BaseFont);

			ApplyGenericColors(Root, BodyBack, BodyFore, BaseFont);

			// Grids are skipped by ApplyGenericColors and styled here through their cell styles
			// instead.
			if (Root is DataGridView grid)
				ApplyToGrid(grid, skin);
		}

		/// <summary>
		/// Controls whose type name contains Ribbon, DockPanel or Splitter are left alone, and so
		/// are grids. The ribbon and dock panel get their own passes.
		/// </summary>
		private static void ApplyGenericColors(Control ctl, Color? BackColor, Color? ForeColor, Font BaseFont)
		{
			string sTypeName = ctl.GetType().Name;
			if (sTypeName.IndexOf("Ribbon", StringComparison.OrdinalIgnoreCase) >= 0 ||
				sTypeName.IndexOf("DockPanel", StringComparison.OrdinalIgnoreCase) >= 0 ||
				sTypeName.IndexOf("Splitter", StringComparison.OrdinalIgnoreCase) >= 0 ||
				ctl is DataGridView)
			{
				return;
			}

			ControlOriginalColors oOriginal = ControlOriginalColorsTable.GetValue(ctl, c => new ControlOriginalColors
			{
				BackColor = c.BackColor,
				ForeColor = c.ForeColor,
				Font = c.Font
			});

			// A colour the skin leaves unset restores the recorded original.
			ctl.BackColor = BackColor ?? oOriginal.BackColor;
			ctl.ForeColor = ForeColor ?? oOriginal.ForeColor;

			// A container that scales by font would rescale its layout if its font changed, so its
			// font is never set.
			bool bUsesOwnFontScaling = ctl is ContainerControl && ((ContainerControl)ctl).AutoScaleMode == AutoScaleMode.Font;
			if (BaseFont != null && !bUsesOwnFontScaling)
				ctl.Font = ReferenceEquals(BaseFont, OriginalBaseFont) ? oOriginal.Font : BaseFont;
		}

		private static void ApplyToGrid(DataGridView Grid, Skin skin)
		{
			Color? oBg = TryGetCustomColor(skin, "--st-bg-body");
			Color? oFg = TryGetCustomColor(skin, "--st-text-body");
			Color? oHeaderBg = TryGetCustomColor(skin, "--st-grid-header-bg");
			Color? oHeaderFg = TryGetCustomColor(skin, "--st-grid-header-text");
			Color? oAltBg = TryGetCustomColor(skin, "--st-grid-alt-row-bg");
			Color? oGridColor = TryGetCustomColor(skin, "--st-grid-border");
			Color? oSelBg = TryGetCustomColor(skin, "--st-selection-bg");
			Color? oSelFg = TryGetCustomColor(skin, "--st-selection-text");

			// The default and header fonts fall back to the grid's own font when a cell style has
			// none, so the recorded fonts are never null.
			GridOriginalStyle oOrig = GridOriginalStyleTable.GetValue(Grid, g => new GridOriginalStyle
			{
				DefaultFont = g.DefaultCellStyle.Font ?? g.Font,
				HeaderFont = g.ColumnHeadersDefaultCellStyle.Font ?? g.Font,
				BackColor = g.BackgroundColor,
				ForeColor = g.DefaultCellStyle.ForeColor,
				HeaderBackColor = g.ColumnHeadersDefaultCellStyle.BackColor,
				HeaderForeColor = g.ColumnHeadersDefaultCellStyle.ForeColor,
				AltBackColor = g.AlternatingRowsDefaultCellStyle.BackColor,
				GridColor = g.GridColor,
				SelectionBackColor = g.DefaultCellStyle.SelectionBackColor,
				SelectionForeColor = g.DefaultCellStyle.SelectionForeColor
			});

			Grid.BackgroundColor = oBg ?? oOrig.BackColor;
			// The body background fills both the empty grid area and the cells.
			Grid.DefaultCellStyle.BackColor = oBg ?? oOrig.BackColor;
			Grid.DefaultCellStyle.ForeColor = oFg ?? oOrig.ForeColor;
			Grid.ColumnHeadersDefaultCellStyle.BackColor = oHeaderBg ?? oOrig.HeaderBackColor;
			Grid.ColumnHeadersDefaultCellStyle.ForeColor = oHeaderFg ?? oOrig.HeaderForeColor;
			Grid.AlternatingRowsDefaultCellStyle.BackColor = oAltBg ?? oOrig.AltBackColor;
			Grid.GridColor = oGridColor ?? oOrig.GridColor;
			Grid.DefaultCellStyle.SelectionBackColor = oSelBg ?? oOrig.SelectionBackColor;
			Grid.DefaultCellStyle.SelectionForeColor = oSelFg ?? oOrig.SelectionForeColor;

			float? fFontBase = GetEffectiveFontSizeBase(skin);
			try
			{
				if (fFontBase != null)
				{
					float fSize = fFontBase.Value;
					// Header text keeps its size relative to the cells. Example: cells at 9pt,
					// headers at 10pt and a base of 7.5pt give a ratio of 0.833, so headers become
					// 8.33pt. A zero original size gives a ratio of 1 to avoid dividing by zero.
					float fRatio = oOrig.DefaultFont.SizeInPoints > 0.0f ? fSize / oOrig.DefaultFont.SizeInPoints : 1.0f;
					Grid.DefaultCellStyle.Font = new Font(oOrig.DefaultFont.FontFamily, fSize, oOrig.DefaultFont.Style);
					Grid.ColumnHeadersDefaultCellStyle.Font = new Font(oOrig.HeaderFont.FontFamily, oOrig.HeaderFont.SizeInPoints * fRatio, oOrig.HeaderFont.Style);
					Grid.Font = new Font(Grid.Font.FontFamily, fSize, Grid.Font.Style);
				}
				else
				{
					// With no size override, the recorded originals come back.
					Grid.DefaultCellStyle.Font = oOrig.DefaultFont;
					Grid.ColumnHeadersDefaultCellStyle.Font = oOrig.HeaderFont;
					Grid.Font = oOrig.DefaultFont;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reaches Theme.RendererColorTable by reflection and sets every public Color field on it.
		/// A --ribbon-&lt;field name&gt; variable wins. Otherwise a Border or Separator name takes
		/// the border colour, a Text or Foreground name takes the text colour, a Hover, Checked or
		/// Selected name takes the accent, and anything else takes the ribbon background. The
		/// checks run in that order, so "SelectedText" counts as text. A category whose colour is
		/// unset leaves its fields as they were.
		/// </summary>
		private static void ApplyToRibbon(object Ribbon, Skin skin)
		{
			try
			{
				object oTheme = GetPropertyValue(Ribbon, "Theme");
				if (oTheme == null) return;
				object oColorTable = GetPropertyValue(oTheme, "RendererColorTable");
				if (oColorTable == null) return;

				// --st-accent-hover is preferred over --st-accent.
				Color? oAccent = TryGetCustomColor(skin, "--st-accent-hover") ?? TryGetCustomColor(skin, "--st-accent");
				Color? oText = TryGetCustomColor(skin, "--st-text-body");
				Color? oRibbonBg = TryGetCustomColor(skin, "--st-bg-ribbon");
				Color? oRibbonBorder = TryGetCustomColor(skin, "--st-dock-border");

				if (oRibbonBg.HasValue)
				{
					// Example: a ribbon background of (40,40,40) has luminance 0.157, so the
					// derived text is white and the derived border is a lightened version of the
					// background.
					if (oText == null) oText = GetContrastingTextColor(oRibbonBg.Value);
					if (oRibbonBorder == null) oRibbonBorder = GetContrastingBorderColor(oRibbonBg.Value);
				}
				RibbonAccentBorderColor = oRibbonBorder;

				foreach (FieldInfo fld in oColorTable.GetType().GetFields())
				{
					if (fld.FieldType != typeof(Color)) continue;
					string sPropVal = skin.StyleSheet.GetCustomProperty("--ribbon-" + fld.Name);
					if (sPropVal != null && CssValueParser.TryParseColor(sPropVal, out Color explicitColor))
					{
						fld.SetValue(oColorTable, explicitColor);
						continue;
					}

					string sName = fld.Name;
					bool bIsBorder = sName.IndexOf("Border", StringComparison.OrdinalIgnoreCase) >= 0
						|| sName.IndexOf("Separator", StringComparison.OrdinalIgnoreCase) >= 0;
					bool bIsText = sName.IndexOf("Text", StringComparison.OrdinalIgnoreCase) >= 0
						|| sName.IndexOf("Foreground", StringComparison.OrdinalIgnoreCase) >= 0;
					bool bIsAccent = sName.IndexOf("Hover", StringComparison.OrdinalIgnoreCase) >= 0
						|| sName.IndexOf("Checked", StringComparison.OrdinalIgnoreCase) >= 0
						|| sName.IndexOf("Selected", StringComparison.OrdinalIgnoreCase) >= 0;

					if (bIsBorder)
					{
						if (oRibbonBorder != null) fld.SetValue(oColorTable, oRibbonBorder.Value);
					}
					else if (bIsText)
					{
						if (oText != null) fld.SetValue(oColorTable, oText.Value);
					}
					else if (bIsAccent)
					{
						if (oAccent != null) fld.SetValue(oColorTable, oAccent.Value);
					}
					else if (oRibbonBg != null)
					{
						fld.SetValue(oColorTable, oRibbonBg.Value);
					}
				}

				(Ribbon as Control)?.Invalidate(true);
			}
			catch
			{
			}
		}

		private static void ApplyToDockPanel(object DockPanel, Skin skin)
		{
			try
			{
				// Switch to the theme named by the skin's .dockpanel rule
				// first. Changing Theme re-initializes every skin element,
				// so this has to run before the colour edits, else they
				// get wiped.
				CssRule dockpanelRule = skin.StyleSheet.FindRule(".dockpanel");
				string sThemeName = dockpanelRule?.GetValue("theme");
				if (!string.IsNullOrEmpty(sThemeName))
				{
					Type tTheme = DockPanel.GetType().Assembly.GetTypes().FirstOrDefault(t => string.Compare(t.Name, sThemeName, StringComparison.OrdinalIgnoreCase) == 0);
					if (tTheme != null) TrySetProperty(DockPanel, "Theme", Activator.CreateInstance(tTheme));
				}

				object oTheme = GetPropertyValue(DockPanel, "Theme");
				if (oTheme == null) return;

				Color? oHeaderBg = TryGetCustomColor(skin, "--st-dock-header-bg");
				Color? oHeaderText = TryGetCustomColor(skin, "--st-dock-text");
				Color? oBorder = TryGetCustomColor(skin, "--st-dock-border");
				Color? oPaneBg = TryGetCustomColor(skin, "--st-dock-pane-bg");
				Color? oSplitter = TryGetCustomColor(skin, "--st-dock-splitter");
				Color? oActiveTab = TryGetCustomColor(skin, "--st-dock-active-tab");

				// Colour the theme's own properties, then its ColorPalette
				// and every sub-palette on that.
				ApplyDockColorHeuristic(oTheme, oHeaderBg, oHeaderText, oBorder, oPaneBg, oSplitter, oActiveTab, null);

				// Sub-palettes are found by type names containing "Palette", and each gets a
				// context from its property name.
				object oPalette = GetPropertyValue(oTheme, "ColorPalette");
				if (oPalette != null)
				{
					ApplyDockColorHeuristic(oPalette, oHeaderBg, oHeaderText, oBorder, oPaneBg, oSplitter, oActiveTab, null);
					foreach (PropertyInfo pp in oPalette.GetType().GetProperties())
					{
						if (!pp.CanRead) continue;
						if (pp.PropertyType.Name.IndexOf("Palette", StringComparison.OrdinalIgnoreCase) < 0) continue;
						object oSubPalette = pp.GetValue(oPalette, null);
						if (oSubPalette != null) ApplyDockColorHeuristic(oSubPalette, oHeaderBg, oHeaderText, oBorder, oPaneBg, oSplitter, oActiveTab, DockContextFor(pp.Name));
					}
				}

				// And then the big one: the per-tab-strip gradients
				// live on the Skin object, not the theme, so they get
				// a direct pass too.
				object oSkin = GetPropertyValue(oTheme, "Skin");
				object oStripSkin = oSkin != null ? GetPropertyValue(oSkin, "DockPaneStripSkin") : null;
				if (oStripSkin != null)
				{
					ApplyTabStripGradients(GetPropertyValue(oStripSkin, "DocumentGradient"), oHeaderText, oHeaderBg, oPaneBg, oActiveTab);
					ApplyTabStripGradients(GetPropertyValue(oStripSkin, "ToolWindowGradient"), oHeaderText, oHeaderBg, oPaneBg, oActiveTab);
				}

				(DockPanel as Control)?.Invalidate(true);
			}
			catch
			{
				// Anything unexpected in the DockPanel structure just
				// leaves the default colours in place.
			}
		}

		/// <summary>
		/// The checks run in order, so a name containing both Caption and Splitter maps to Header.
		/// Null means the pane-background defaults apply.
		/// </summary>
		private static string DockContextFor(string sPropertyName)
		{
			if (sPropertyName.IndexOf("Caption", StringComparison.OrdinalIgnoreCase) >= 0) return "Header";
			if (sPropertyName.IndexOf("Splitter", StringComparison.OrdinalIgnoreCase) >= 0) return "Splitter";
			if (sPropertyName.IndexOf("TabSelectedActive", StringComparison.OrdinalIgnoreCase) >= 0) return "ActiveTab";
			return null;
		}

		/// <summary>
		/// The context picks the backdrop that text must contrast with. A Text property keeps the
		/// skin's text colour only if it contrasts enough with that backdrop. Example: white text
		/// on a (200,200,200) pane gives a difference of 0.216, which is under 0.40, so black is
		/// used. Border, Separator and Grip names take the border colour. When the border colour is
		/// null, they fall through to the context colour, then to header, then to pane. Read-only
		/// properties are skipped.
		/// </summary>
		private static void ApplyDockColorHeuristic(object Target, Color? HeaderBack, Color? Text, Color? Border, Color? PaneBack, Color? Splitter, Color? ActiveTab, string sContext)
		{
			Color? oBackdrop = sContext == "Splitter" ? Splitter
				: sContext == "ActiveTab" ? ActiveTab
				: sContext == "Header" ? HeaderBack
				: PaneBack;

			foreach (PropertyInfo pp in Target.GetType().GetProperties())
			{
				if (pp.PropertyType != typeof(Color)) continue;
				if (!pp.CanWrite) continue;
				string sName = pp.Name;

				if (sName.IndexOf("Text", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					Color? oChosenText = Text;
					if (oBackdrop != null && (oChosenText == null || !HasAdequateContrast(oChosenText.Value, oBackdrop.Value)))
						oChosenText = GetContrastingTextColor(oBackdrop.Value);
					if (oChosenText != null) TrySetProperty(Target, pp.Name, oChosenText.Value);
					continue;
				}

				bool bIsBorder = sName.IndexOf("Border", StringComparison.OrdinalIgnoreCase) >= 0
					|| sName.IndexOf("Separator", StringComparison.OrdinalIgnoreCase) >= 0
					|| sName.IndexOf("Grip", StringComparison.OrdinalIgnoreCase) >= 0;

				if (bIsBorder && Border != null)
				{
					TrySetProperty(Target, pp.Name, Border.Value);
					continue;
				}

				if (sContext == "Splitter" && Splitter != null) { TrySetProperty(Target, pp.Name, Splitter.Value); continue; }
				if (sContext == "ActiveTab" && ActiveTab != null) { TrySetProperty(Target, pp.Name, ActiveTab.Value); continue; }
				if (sContext == "Header" && HeaderBack != null) { TrySetProperty(Target, pp.Name, HeaderBack.Value); continue; }

				if (sName.IndexOf("Header", StringComparison.OrdinalIgnoreCase) >= 0
					|| sName.IndexOf("Caption", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					if (HeaderBack != null) TrySetProperty(Target, pp.Name, HeaderBack.Value);
					continue;
				}
				if (PaneBack != null) TrySetProperty(Target, pp.Name, PaneBack.Value);
			}
		}

		/// <summary>
		/// Treats each readable, non-null property as a gradient with StartColor, EndColor and
		/// TextColor, and skips hover states. Inactive is tested before Active because "Inactive"
		/// contains "Active". Setting the start and end to the same colour gives a flat fill.
		/// </summary>
		private static void ApplyTabStripGradients(object GradientContainer, Color? Text, Color? HeaderBack, Color? PaneBack, Color? ActiveTab)
		{
			if (GradientContainer == null) return;
			foreach (PropertyInfo pp in GradientContainer.GetType().GetProperties())
			{
				if (!pp.CanRead) continue;
				object oGrad = pp.GetValue(GradientContainer, null);
				if (oGrad == null) continue;
				string sName = pp.Name;
				if (sName.IndexOf("Hover", StringComparison.OrdinalIgnoreCase) >= 0) continue;

				Color? oBack;
				if (sName.IndexOf("Inactive", StringComparison.OrdinalIgnoreCase) >= 0) oBack = PaneBack;
				else if (sName.IndexOf("Active", StringComparison.OrdinalIgnoreCase) >= 0 && sName.IndexOf("Caption", StringComparison.OrdinalIgnoreCase) >= 0) oBack = HeaderBack;
				else if (sName.IndexOf("Active", StringComparison.OrdinalIgnoreCase) >= 0) oBack = ActiveTab;
				else oBack = HeaderBack;

				if (oBack != null)
				{
					TrySetProperty(oGrad, "StartColor", oBack.Value);
					TrySetProperty(oGrad, "EndColor", oBack.Value);
				}

				Color? oTabText = Text;
				if (oBack != null && (oTabText == null || !HasAdequateContrast(oTabText.Value, oBack.Value)))
					oTabText = GetContrastingTextColor(oBack.Value);
				if (oTabText != null) TrySetProperty(oGrad, "TextColor", oTabText.Value);
			}
		}

		/// <summary>
		/// Returns null when no public property has that exact name.
		/// </summary>
		private static object GetPropertyValue(object obj, string sPropertyName)
		{
			PropertyInfo pp = obj.GetType().GetProperty(sPropertyName);
			return pp != null ? pp.GetValue(obj, null) : null;
		}

		/// <summary>
		/// Does nothing if the property is missing or read-only, which lets the heuristics try
		/// names that a given object may not have.
		/// </summary>
		private static void TrySetProperty(object obj, string sPropertyName, object Value)
		{
			PropertyInfo pp = obj.GetType().GetProperty(sPropertyName);
			if (pp != null && pp.CanWrite)
				pp.SetValue(obj, Value, null);
		}

		/// <summary>
		/// Returns null when the variable is absent or does not parse, so callers can fall back
		/// with ??.
		/// </summary>
		private static Color? TryGetCustomColor(Skin skin, string sVarName)
		{
			string sVal = skin.StyleSheet.GetCustomProperty(sVarName);
			if (sVal == null) return null;
			return CssValueParser.TryParseColor(sVal, out Color c) ? c : null;
		}

		/// <summary>
		/// Weighted sum of the channels, scaled to the range 0 to 1. Example: pure red gives 0.299
		/// and white gives 1.0.
		/// </summary>
		private static double RelativeLuminance(Color c)
		{
			return (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
		}

		private static Color GetContrastingTextColor(Color background)
		{
			// Mid-grey (128,128,128) has luminance 0.502, so it gets black text.
			return RelativeLuminance(background) > 0.5 ? Color.Black : Color.White;
		}

		private static Color GetContrastingBorderColor(Color background)
		{
			// A light background is darkened by 30% and a dark one lightened by 50%.
			return RelativeLuminance(background) > 0.5 ? ControlPaint.Dark(background, 0.30f) : ControlPaint.Light(background, 0.50f);
		}

		private static bool HasAdequateContrast(Color a, Color b)
		{
			// Requires the luminances to differ by at least 0.40. Black on white differs by 1.0
			// and passes.
			return Math.Abs(RelativeLuminance(a) - RelativeLuminance(b)) >= 0.40;
		}
	}
}
