/*
 * Exposes a single BarcodeDefaults object as an editable record in the BaseDataSet property model,
 * so its default user, project, task, category, text, location and device values can be shown and
 * changed. Reload and Update pass the object's own sRegKey to LoadFromReg and SaveToReg.
 * Get/SetPropertyObjectValue map column keys to the object's getters and setters, and hand any
 * other key to the base. GetPropertyComboBoxListChoices builds dropdown lists from the global
 * user, project and category sets, and builds the task list from the project id currently stored.
 * GetPropertyDescriptors adds ten descriptors whose column keys match the switch cases.
 */
using System.ComponentModel;
using System;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
/// <summary>
/// Holds no rows of its own beyond the one record from CreateRecord. Every property read and write
/// goes through the wrapped BarcodeDefaults instance.
/// </summary>
public class BarcodeDefaultsSet : BaseDataSet 
{
    /// <summary>
    /// Reference passed in by the caller and never replaced, so edits made here change the caller's
    /// object directly.
    /// </summary>
    private BarcodeDefaults BarcodeDefaults;

    //=========================================================================================================================
    //= constructor
    //===============
	public BarcodeDefaultsSet (GlobalVars gv, BarcodeDefaults defaults) : base (gv)
    {
	    // Init BaseDataSet variables
        this.BarcodeDefaults = defaults;
        // These base fields are assigned before CreateRecord below, so anything it reads from them
        // is already set.
        this.sDbTable = "Tasks";
        this.sDbNameColumn = "[Desc]";
        this.sImageName = Images.BARCODE;
        this.sDisplayName = "Barcode Defaults";
        this.sDisplayDesc = "Default barcode values to help reduce the number of scans";

        // Called last, after the wrapped object and all base fields above have been assigned.
        CreateRecord();
    }

    protected override BaseDataSet CreateInstance ()
    {
        // Any base code that clones a set through CreateInstance fails here, so new instances can
        // only come from the constructor with an existing BarcodeDefaults.
        throw new NotImplementedException("CreateInstance is not supported for BarcodeDefaultsSet -- use the constructor directly.");
    }

    //=========================================================================================================================
    //= Reload
    //==========
    public override void Reload ()
    {
        // Replaces the wrapped object's values with those read from its own sRegKey, overwriting
        // edits made through SetPropertyObjectValue that were not yet written.
        this.BarcodeDefaults.LoadFromReg(this.BarcodeDefaults.sRegKey);
    }
    //=========================================================================================================================
    //= Update
    //==========
    public override void Update ()
    {
        // Writes the current values back to the same key that Reload reads from.
        this.BarcodeDefaults.SaveToReg(this.BarcodeDefaults.sRegKey);
    }

    //=========================================================================================================================
    //= property accessors
    //======================

    public override Object GetPropertyObjectValue (
        BaseDisplayOptions DisplayOptions, 
        string sDbColumn)
    {
        // The four id-backed keys (user, project, task, category) return a TreeListItem pairing a
        // looked-up display name with the stored id, and pass sNoItems to each name lookup. Task
        // name, the three texts, location and device return the raw stored value.
        switch (sDbColumn)
        {
            case "User_Property":      return new TreeListItem(BarcodeDefaults.GetUserName(sNoItems), BarcodeDefaults.sUserId);
            case "Project_Property":   return new TreeListItem(BarcodeDefaults.GetProjectName(sNoItems), BarcodeDefaults.sProjectId);
            case "ProjectTask_Property": return new TreeListItem(BarcodeDefaults.GetTaskName(sNoItems), BarcodeDefaults.sTaskId);
            case "ProjectTaskName_Property": return BarcodeDefaults.sTaskName;
            case "Category_Property":  return new TreeListItem(BarcodeDefaults.GetCategoryName(sNoItems), BarcodeDefaults.sCategoryId);
            case "Text1_Property":     return BarcodeDefaults.sText1;
            case "Text2_Property":     return BarcodeDefaults.sText2;
            case "Text3_Property":     return BarcodeDefaults.sText3;
            case "Location_Property":  return BarcodeDefaults.sLocation;
            case "Device_Property":    return BarcodeDefaults.sDevice;
            // Any key not listed above, including the base set's own columns, is resolved by the
            // base GetObjectValue.
            default:                      return GetObjectValue(sDbColumn);
        }
    }
    //=========================================================================================================================
    //= property accessors
    //======================

    public override void SetPropertyObjectValue (
        BaseDisplayOptions DisplayOptions, 
        string sDbColumn,
        Object obj)
    {
        // The incoming obj is passed through unchanged, so each BarcodeDefaults setter must handle
        // whatever the grid supplies, such as a TreeListItem for the id-backed keys. These keys
        // must stay identical to those in GetPropertyObjectValue and GetPropertyDescriptors.
        switch (sDbColumn)
        {
            case "User_Property":      BarcodeDefaults.SetUserId(obj);      break;
            case "Project_Property":   BarcodeDefaults.SetProjectId(obj);   break;
            case "ProjectTask_Property": BarcodeDefaults.SetTaskId(obj); break;
            case "ProjectTaskName_Property": BarcodeDefaults.SetTaskName(obj); break;
            case "Category_Property":  BarcodeDefaults.SetCategoryId(obj);  break;
            case "Text1_Property":     BarcodeDefaults.SetText1(obj);       break;
            case "Text2_Property":     BarcodeDefaults.SetText2(obj);       break;
            case "Text3_Property":     BarcodeDefaults.SetText3(obj);       break;
            case "Location_Property":  BarcodeDefaults.SetLocation(obj);    break;
            case "Device_Property":    BarcodeDefaults.SetDevice(obj);      break;
            // Keys this set does not know are stored through the base SetObjectValue.
            default:                      SetObjectValue(sDbColumn, obj);      break;
        }
    }

    //=========================================================================================================================
    //= GetPropertyComboBoxListChoices
    //==================================
	public override StandardValuesCollection GetPropertyComboBoxListChoices (
		string sDbColumn,
		bool bAddAllOption, 
		bool bAddNoneOption) 
	{
        // Builds a one-entry fallback list whose text and value are both sNoItems. It is returned
        // only when the task list is requested while no project id is stored.
        var selectIfIndex = new List<TreeListItem>();
        TreeListItem treeListItem = new TreeListItem ( sNoItems, sNoItems );
        selectIfIndex.Insert(0, treeListItem);
        var noItemCollection = new StandardValuesCollection (selectIfIndex);

        switch (sDbColumn)
        {
	        case "User_Property":
			    // Each global list is refetched with GetGlobal...Set(true) and stored back into
			    // GlobalVars before its choices are taken. These calls always ask for no "all"
			    // option and a "none" option, whatever the caller passes in bAddAllOption and
			    // bAddNoneOption.
			    this.GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);

	        case "Project_Property":
			    this.GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);

	        case "Category_Property":
			    this.GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
                return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);

            case "ProjectTask_Property":
        	    // The task list depends on sProjectId at the moment of the call. For example, with
        	    // project id "P1" stored, only the tasks GetTaskListChoices returns for "P1" are
        	    // offered, completed tasks included, plus a none entry.
        	    var projectTaskSetDesiredProperty = new ProjectTaskSet(this.GlobalVars);
                if (!string.IsNullOrEmpty(BarcodeDefaults.sProjectId))
                {
                    return projectTaskSetDesiredProperty.GetTaskListChoices(
                        BarcodeDefaults.sProjectId,
                        "",
                        "",
                        bAddNoneOption: true,
                        bShowCompletedTasks: true);
                }
                // With an empty or null project id, control falls out of the switch to the single
                // sNoItems entry.
                break;

            // Task name, the text fields, location, device and all base columns use the base
            // lookup with the caller's flags unchanged.
            default: return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        return noItemCollection;
    }

    //=========================================================================================================================
    //= GetPropertyDescriptors
    //==========================
    public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
    {
    
	    // The base descriptors come first, and the ten below are appended after them. The second
	    // argument is the label shown, and the third is the column key routed through the Get/Set
	    // switches.
	    List<RecordsetPropertyDescriptor> Attributes = base.GetPropertyDescriptors();

        // The five "Records" entries (user, project, task, task name, category) are grouped under
        // PrimaryInfo and ordered 1 to 5 within that group.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "User", 
            "User_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Records", (int)CategorySorter.PrimaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Default employee"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }
        ));

        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Project", 
            "Project_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Records", (int)CategorySorter.PrimaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Default project"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }
        ));

        // Gets its dropdown from GetTaskListChoices, so its choices change with the project stored
        // at the time the list is opened.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Project task", 
            "ProjectTask_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Records", 
                (int)CategorySorter.PrimaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Default task"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }
        ));
	    		
        // A separate free-text value stored alongside the task id. It has no case in the combo
        // switch, so its choices come from the base.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Project task name", 
            "ProjectTaskName_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Records", (int)CategorySorter.PrimaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Default task name"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)
            }
        ));
	    		
        // The last entry in the "Records" group. Its choices come from the refreshed global
        // category set.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Category", 
            "Category_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Records", (int)CategorySorter.PrimaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Type of work performed"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)
            }
        ));
	    		
        // The "Text values" group uses SecondaryInfo. PropertyOrder restarts at 1 here because the
        // ordering applies within each group.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Text 1", 
            "Text1_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Text values", (int)CategorySorter.SecondaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Text 1 value"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }
        ));
	    		
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Text 2", 
            "Text2_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Text values", (int)CategorySorter.SecondaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Text 2 value"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }
        ));
	    		
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Text 3", 
            "Text3_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Text values", (int)CategorySorter.SecondaryInfo, (int)CategorySorter.Max),
                new DescriptionAttribute("Text 3 value"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }
        ));
	    		
        // The "Extras" group uses Extra and again restarts PropertyOrder at 1, placing location
        // before device.
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Location", 
            "Location_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Extras", (int)CategorySorter.Extra, (int)CategorySorter.Max),
                new DescriptionAttribute("Location where work was performed"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }
        ));
	    		
        Attributes.Add(new BarcodeDefaultsPropertyDescriptor
        (
            this, 
            "Device", 
            "Device_Property", 
            new Attribute[]
            {
                new CategorySorterAttribute("Extras", (int)CategorySorter.Extra, (int)CategorySorter.Max),
                new DescriptionAttribute("Device used to perform work"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }
        ));

        // Returns the base list with the ten barcode descriptors appended in the order added.
        return Attributes;
    }

}

}
