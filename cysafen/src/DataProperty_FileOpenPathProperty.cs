/*
 * Three StringValueProperty subclasses that add nothing but their type, so a file-open path, a
 * file-save path and a directory can be told apart while their text comes from the base class.
 */
namespace cysafen
{
	public class FileOpenPathProperty : StringValueProperty
	{
		public FileOpenPathProperty(string sPathname, string displaytext="") : base(sPathname, displaytext)
		{ }
	}


	public class FileSavePathProperty : StringValueProperty
	{
		public FileSavePathProperty(string sPathname, string displaytext="") : base(sPathname, displaytext)
		{ }
	}


	public class DirectoryProperty : StringValueProperty
	{
		public DirectoryProperty(string sPathname, string displaytext="") : base(sPathname, displaytext)
		{ }
	}
}
