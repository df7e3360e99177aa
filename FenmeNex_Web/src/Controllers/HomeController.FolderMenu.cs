using System.Collections.Generic;

namespace FenmeNex_Web.Controllers
{
	public partial class HomeController
	{
		// The folder editor's context menu for the selected folder: renaming it (AjaxRenameFolder). None without a folder.
		static List<cysafen.MenuCmdItem> GetFolderEditorContextMenu(string SelectedFolder)
		{
			List<cysafen.MenuCmdItem> MenuItems = new List<cysafen.MenuCmdItem>();
			if (string.IsNullOrEmpty(SelectedFolder))
				return MenuItems;
			MenuItems.Add(new cysafen.MenuCmdItem("Rename folder", cysafen.Images.FOLDER_OPENED, SelectedFolder, "RenameFolder"));
			return MenuItems;
		}
	}
}
