/*
 * Wraps the choice of one report style for a property editor, holding it as a style GUID and
 * looking up the name through the owning Report on each read. Text reads the name from the GUID
 * and writes by looking the name up, so the displayed name follows the style's current sName.
 */
namespace rptdata
{
    public class RptStylesProperty
    {
        public RptReport Report = null;
        public string sSelectedStyleId = "";
        public string sSelectedStyleName = "";
        /// <summary>
        /// Loosely typed value that SetStyleByName sets to the selected GUID; the copy constructor
        /// shares the same object.
        /// </summary>
        public object Value { get; set; }

        /*****************************************************/
        // Constructor
        /*****************************************************/
        public RptStylesProperty(RptReport report, string styleid)
        {
            Report = report;
            sSelectedStyleId = styleid;
        }
        /*****************************************************/
        // Copy Constructor
        /*****************************************************/
        public RptStylesProperty(RptStylesProperty Src)
        {
            Report = Src.Report;
            sSelectedStyleId = Src.sSelectedStyleId;
            sSelectedStyleName = Src.sSelectedStyleName;
            Value = Src.Value;
        }

        /*****************************************************/
        // Return styles name
        /*****************************************************/
        public string GetStyleName()
        {
            // With no Report, or with a GUID that matches no style, the name is empty text.
            if (Report == null) return "";

            RptStyle Style = Report.GetStyleById(sSelectedStyleId);
            if (Style != null) return Style.sName;

            return "";
        }
        /*****************************************************/
        // Set style based on the name passed in
        /*****************************************************/
        public void SetStyleByName(string sName)
        {
            if (Report == null) return;

            // An unknown name leaves the GUID unchanged, but Value and sSelectedStyleName are
            // still set, so sSelectedStyleName can hold a name that Text does not return.
            RptStyle Style = Report.FindStyleByName(sName);
            if (Style != null) sSelectedStyleId = Style.sGuid;

            Value = sSelectedStyleId;
            sSelectedStyleName = sName;
        }

        /*****************************************************/
        /* return string to display for value type */
        /*****************************************************/
        public virtual string Text
        {
            // Reads through the GUID rather than through sSelectedStyleName.
            get { return GetStyleName(); }
            set { SetStyleByName(value); }
        }

        /*****************************************************/
        /* return string to display for object */
        /*****************************************************/
        public override string ToString()
        {
            return Text;
        }
    }
}
