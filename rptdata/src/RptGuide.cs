/*
 * Represents a positioning guide in a report section, given as a position along a vertical or
 * horizontal axis. It round-trips through an OBJGUIDE XML element. Load needs Report set first: it
 * finds the section by the saved name and adds the guide to that section's Guides, skipping
 * unknown sections. A missing GUID is replaced by a new upper-case one.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace rptdata
{
    public class RptGuide
    {
        [IgnoreDataMember]
        public RptReport Report;

        [IgnoreDataMember]
        public RptSection Section;

        public string sGuid = "";
        public bool bVertical;
        public double dPos;
        public double dOrigPos;

        public string sSection;
        public bool bDelete;


        public RptGuide()
        { }

        public virtual bool Load(XElement XElement, ref string sError)
        {
            try
            {
                RptReport.GetXlmValue(XElement, "GUID", out sGuid);
                RptReport.GetXlmValue(XElement, "VERTICAL", false, out bVertical);
                RptReport.GetXlmValue(XElement, "POSITION", out dPos);
                RptReport.GetXlmValue(XElement, "SECTION", out sSection);

                if (string.IsNullOrEmpty(sGuid))
                    sGuid = Guid.NewGuid().ToString().ToUpper();

                RptSection section = Report.FindSection(sSection);

                if (section != null)
                    section.Guides.Add(this);

                return true;
            }
            catch (Exception e)
            {
                sError += e.Message;
                return false;
            }
        }

        public XElement Save()
        {
            XElement xEle = new XElement("OBJGUIDE");
            xEle.Add(
                new XElement("GUID", sGuid),
                new XElement("VERTICAL", bVertical ? "1" : "0"),
                new XElement("POSITION", dPos),
                new XElement("SECTION", sSection == null ? "" : sSection)
            );
            return xEle;
        }



    }
}
