/*
 * Defines flat data carriers used alongside the HomeController, most built by copying fields from
 * cysafen objects. JSMenuCmdItem's constructor nests the others: it wraps NewWindowInfo in a
 * JSNewWindowInfo, which in turn wraps its recordset in a JSRecordset, so one call converts the
 * whole chain. Those converting constructors skip all copying when their source is null, leaving
 * the defaults in place. JsStPrompt differs: it reads its source without a null check. The
 * remaining classes hold menu, status, prompt and grid-row styling values with preset defaults.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using cysafen;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
    }

    /// <summary>
    /// Pairs an image name with its size; being internal, it cannot appear in public signatures
    /// outside this assembly.
    /// </summary>
    internal class ImageCacheItem
    {
        public string ImageName {get; set;}
        public int ImageSize {get; set;}
    }

    /// <summary>
    /// A menu entry that can nest: sub holds child entries of the same type, so a menu is a tree.
    /// Unlike the string members, which default to empty, sub and events start null, so code
    /// walking the tree must check them.
    /// </summary>
    public class JSContextMenuItem
    {
        public string type {get; set;}
        public List<JSContextMenuItem> sub {get; set;}
        public List<JSContextMenuEvent> events {get; set;}
        public string text {get; set;} = "";
        public string value {get; set;} = "";
        public string valuekey {get; set;} = "";
        public string pathname {get; set;} = "";
        public string icon {get; set;} = "";
        public string ImgBase64 {get; set;} = "";
        public bool enabled {get; set;} = true;
        public string imagename {get; set;} = "";
        /// <summary>
        /// Starts as a fresh command with its own defaults, so MenuCmd is non-null unless a caller
        /// assigns null.
        /// </summary>
        public JSMenuCmdItem MenuCmd {get; set;} = new JSMenuCmdItem();
        public string DeleteCmdName {get; set;} = "Delete";
        public string PropertiesCmdName {get; set;} = "Properties";
    }

    public class JSMenuCmdItem
    {
        public JSRecordset SenderRecordset {get; set;}
        public JSRecordset TargetRecordset {get; set;}
        public string text {get; set;} = "";
        public object value {get; set;} = "";
        public string PerformMenuAction {get; set;}
        public string ExtraInfo {get; set;}
        public object[] PerformMenuActionParameters {get; set;}
        public Prompt Prompt {get; set;}
        public JSNewWindowInfo NewWindowInfo {get; set;}
        public string OpenReportByPathname {get; set;}
        public string CreateNewObjectType {get; set;}
        public string TargetReportPath {get; set;}
        public string TargetReportObjectId {get; set;}
        public string DeleteCmdName {get; set;} = "Delete";
        public string PropertiesCmdName {get; set;} = "Properties";
        public string ProjectAssistantCmdName { get; set; } = "Project Assistant";
        public JSMenuCmdItem() {}

        /// <summary>
        /// Copies text, value, action name, target report fields and Prompt from the source. Prompt
        /// is assigned as it is rather than converted. The other members keep their defaults,
        /// including ExtraInfo, the recordsets and PerformMenuActionParameters.
        /// </summary>
        public JSMenuCmdItem(cysafen.MenuCmdItem MenuCmdItem)
        {
            if(MenuCmdItem != null)
            {
                this.text = MenuCmdItem.Text;
                this.value = MenuCmdItem.Value;
                this.PerformMenuAction = MenuCmdItem.PerformMenuAction;
                this.TargetReportPath = MenuCmdItem.TargetReportPath;
                this.TargetReportObjectId = MenuCmdItem.TargetReportObjectId;
                // Conversion happens only when the source has window info. Otherwise NewWindowInfo
                // stays null rather than becoming an empty JSNewWindowInfo.
                if(MenuCmdItem.NewWindowInfo != null)
                {
                    this.NewWindowInfo = new JSNewWindowInfo(MenuCmdItem.NewWindowInfo);
                }
                this.Prompt = MenuCmdItem.Prompt;
            }
        }
    }

    public class JSContextMenuEvent
    {
        public string click {get; set;}
    }

    /// <summary>
    /// Identifies one record by its dataset's type, table and GUID.
    /// </summary>
    public class JSRecordset
    {
        public string datatype {get; set;}
        public string tablename {get; set;}
        public string recordid {get; set;}
        public JSRecordset() {}

        public JSRecordset(cysafen.BaseDataSet Recordset)
        {
            if(Recordset != null)
            {
                // Type.ToString gives the runtime type's full name. A subclass of BaseDataSet
                // therefore reports its own namespace-qualified name, not the base name.
                this.datatype = Recordset.GetType().ToString();
                this.tablename = Recordset.sDbTable;
                this.recordid = Recordset.GetGUID();
            }
        }
    }

    public class JSNewWindowInfo
    {
        public JSRecordset Recordset {get; set;}
        /// <summary>
        /// Declared as a public field rather than a property, as are the string members below.
        /// </summary>
        public Dictionary<string, string> DisplayOptionsFilterDictionary;
        public string sTitle;
        public string sContentType;
        public string sContentDescription;
        public JSNewWindowInfo() {}

        public JSNewWindowInfo(cysafen.NewWindowInfo NewWindowInfo)
        {
            if(NewWindowInfo != null)
            {
                if (NewWindowInfo.Recordset != null)
                {
                    this.Recordset = new JSRecordset(NewWindowInfo.Recordset);
                }
                // Both the options object and its FilterDictionary must be present. If either is
                // null, this field stays null rather than holding an empty dictionary.
                if (NewWindowInfo.DisplayOptionsOptions != null && NewWindowInfo.DisplayOptionsOptions.FilterDictionary != null)
                {
                    // Copies the entries into a new dictionary, so later additions to or removals
                    // from the source's FilterDictionary do not show up here.
                    this.DisplayOptionsFilterDictionary = new Dictionary<string, string>(NewWindowInfo.DisplayOptionsOptions.FilterDictionary);
                }
                this.sTitle = NewWindowInfo.sTitle;
                this.sContentType = NewWindowInfo.ContentType.ToString();
                this.sContentDescription = NewWindowInfo.sContentDescription;
            }
        }
    }

    /// <summary>
    /// Every list starts empty rather than null, so callers can Add messages, paths or prompts
    /// directly. The string members likewise start empty.
    /// </summary>
    public class JSBcDataValues
    {
        public string sError {get; set;} = "";
        public string StatusLabel_Text {get; set;} = "";
        public string EmployeeLabel_Text {get; set;} = "";
        public string ProjectLabel_Text {get; set;} = "";
        public string TaskLabel_Text {get; set;} = "";
        public ArrayList Prompts {get; set;} = new ArrayList();
        public ArrayList Errors {get; set;} = new ArrayList();
        public ArrayList MessageBoxAlerts {get; set;} = new ArrayList();
        public ArrayList ShellExecutePaths {get; set;} = new ArrayList();
        public ArrayList FilePreviewPaths {get; set;} = new ArrayList();
        public ArrayList PlaySoundPaths {get; set;} = new ArrayList();
    }

    public class JsStPrompt
    {
        /// <summary>
        /// The source must not be null, since every line reads from it and there is no guard. All
        /// instance members are overwritten, so the initializers below matter only as the values
        /// that exist before the copy runs.
        /// </summary>
        public JsStPrompt(Prompt Prompt)
        {
            this.sTitle = Prompt.sTitle;
            this.sPrompt = Prompt.sPrompt;
            this.sValue = Prompt.sValue;
            this.sField = Prompt.sField;
            this.sRuleBits = Prompt.sRuleBits;
            this.sContainsValue = Prompt.sContainsValue;
            this.sRuleChoices = Prompt.sRuleChoices;
            this.sDoubleVerifyAnswer = Prompt.sDoubleVerifyAnswer;

            this.bScanValue = Prompt.bScanValue;
            this.bRequestQty = Prompt.bRequestQty;
            this.dQtyEntered = Prompt.dQtyEntered;
            this.bCollectValue = Prompt.bCollectValue;
            this.bMultiline = Prompt.bMultiline;
            this.bValueEntered = Prompt.bValueEntered;
            this.nRuleType = Prompt.nRuleType;
            this.nInfoType = Prompt.nInfoType;
            this.bDoubleVerifyWithAnswer = Prompt.bDoubleVerifyWithAnswer;
            this.bCancelOperation = Prompt.bCancelOperation;

            // The two message-box values are cast to int, so they hold the numeric value of the
            // source's values rather than their names.
            this.MbIcon = (int)Prompt.MbIcon;
            this.MbButtons = (int)Prompt.MbButtons;
        }
           
        public string sTitle {get; set;} = "";
        public string sPrompt {get; set;} = "";
        public string sValue {get; set;} = "";
        public string sField {get; set;} = "";
        public string sRuleBits {get; set;} = "";
        public string sContainsValue {get; set;} = "";
        public string sRuleChoices {get; set;} = "";
        public string sDoubleVerifyAnswer {get; set;} = "";
        public bool bScanValue {get; set;} = true;
        public bool bRequestQty {get; set;}
        public double dQtyEntered {get; set;}
        public bool bCollectValue {get; set;} = true;
        public bool bMultiline {get; set;}
        public bool bValueEntered {get; set;}
        public int nRuleType {get; set;}
        public int nInfoType {get; set;}
        public bool bDoubleVerifyWithAnswer {get; set;} = true;
        public bool bCancelOperation {get; set;}
        /// <summary>
        /// These static members are shared by all prompts and are not set by the constructor.
        /// Changing one affects every instance.
        /// </summary>
        public static string sDoubleVerifyPROMPT {get; set;} = "Enter YES to proceed";
        public static string sDoubleVerifyYES {get; set;} = "YES";
        public int MbIcon {get; set;} = 48;
        public int MbButtons {get; set;} = 4;
    }

    /// <summary>
    /// Styling for one grid row, keyed by RecordId. The Has flags sit beside the colour, height and
    /// font values they relate to.
    /// </summary>
    public class GridRowStyle
    {
        public string RecordId = "";
        public bool HasBkColor;
        public bool HasHeightMultiplier;
        /// <summary>
        /// The background and text channels both start at 255 each, and HeightMultiplier starts at
        /// 1.
        /// </summary>
        public int BkAlpha = 255;
        public int BkRed = 255;
        public int BkGreen = 255;
        public int BkBlue = 255;
        public double HeightMultiplier = 1;
        public bool HasTextColor;
        public bool HasFontStyle;
        public bool Bold;
        public bool Italic;
        public bool Underline;
        public bool Strikeout;
        public int TxAlpha = 255;
        public int TxRed = 255;
        public int TxGreen = 255;
        public int TxBlue = 255;
        public string sColmBkClrs = "";
    }
}
