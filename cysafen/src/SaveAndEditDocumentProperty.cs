/*
 * Holds a document image, its path and a saved flag; Text shows only the file name of the path,
 * while setting Text replaces the whole path.
 */
namespace cysafen
{
    public class SaveAndEditDocumentProperty
	{
		public System.Drawing.Image DocumentImage;
        public string sPathname = "";
        public bool bDocumentSaved;

        public SaveAndEditDocumentProperty()
		{ }

        /// <summary>
        /// The copy shares the same Image instance rather than cloning it; a null source leaves the
        /// defaults.
        /// </summary>
        public SaveAndEditDocumentProperty(SaveAndEditDocumentProperty Src)
        {
            if(Src!=null)
            {
                sPathname = Src.sPathname;
                DocumentImage = Src.DocumentImage;
                bDocumentSaved = Src.bDocumentSaved;
            }

        }

        public virtual string Text
        {
	        get
	        {
		        // E.g. a path of "docs/a.pdf" shows as "a.pdf".
		        return System.IO.Path.GetFileName(sPathname);
	        }
	        set
	        {
                sPathname = value;
	        }
        }

        public override string ToString()
        {
	        return Text;
        }
    }
}
