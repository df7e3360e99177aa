using System;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace rptdata
{
  public class RptGuide
  {
    [IgnoreDataMember]
    public RptReport Report = null;
    [IgnoreDataMember]
    public RptSection Section = null;
    
    public string sGuid = "";
    public bool bVertical = false;
    public double dPos = 0;
    public double dOrigPos = 0; // for special bbox situations
    public string sSection; // section guid is section cound like "0,0" because it is stringtraced during recording

    public bool bDelete = false; // to keep record of which objects to delete

    public virtual bool Load(XElement XElement, ref string sError)
    {
      try
      {
        RptReport.GetXlmValue(XElement, "GUID", out sGuid);
        RptReport.GetXlmValue(XElement, "VERTICAL", false, out bVertical);
        RptReport.GetXlmValue(XElement, "POSITION", out dPos);
        RptReport.GetXlmValue(XElement, "SECTION", out sSection);

        // if no guid, set it - less secure, children will resolve lookup
        if (string.IsNullOrEmpty(sGuid)) sGuid = System.Guid.NewGuid().ToString().ToUpper();

        // add child to parent section if found
        RptSection ParentSection = Report.FindSection(sSection);
        if (ParentSection != null) ParentSection.Guides.Add(this);

        return true;
      }
      catch (System.Exception se) { sError += se.Message; }

      return false;
    } // end Load()

    public XElement Save()
    {
      
      // root element
      XElement XElementGuidObj = new XElement("OBJGUIDE");
      XElementGuidObj.Add(new XElement("GUID",     sGuid));
      XElementGuidObj.Add(new XElement("VERTICAL", (bVertical ? "1" : "0")));
      XElementGuidObj.Add(new XElement("POSITION", dPos));
      XElementGuidObj.Add(new XElement("SECTION",  (null != sSection ? sSection : "")));

      return XElementGuidObj;
    } // end Save()
  } // end RptGuide class
} // end rptdata
