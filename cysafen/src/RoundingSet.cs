/*
 * RoundingSet keeps named rounding profiles in the Rounding table and binds them to a property
 * grid, menus and grid columns. It sets up positional OleDb commands on the inherited DataAdapter
 * and keeps each profile in one row: a method code, a fields code, and four slots that pair an
 * upper duration, stored in seconds and shown in hours, with an interval stored and shown in
 * minutes. The grid reads and writes through GetPropertyObjectValue and SetPropertyObjectValue,
 * keyed by the "_Property" names that GetPropertyDescriptors registers. GetMinutesFromDuration
 * picks a slot's interval for a length of time. RoundingVars.RoundsSeconds snaps a seconds value
 * to a multiple of an interval.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

namespace cysafen
{
	public class RoundingSet : BaseDataSet
	{
		/// <summary>
		/// Display text for the stored id "0". QueryRoundingName returns it for that id, and the
		/// record combo box lists it with the value "0".
		/// </summary>
		public const string NOROUNDING = "[No Rounding]";

		/// <summary>
		/// Sets the table name, name column and display captions, then builds the four adapter
		/// commands against the inherited Connection.
		/// </summary>
		public RoundingSet( GlobalVars gv ) : base( gv ) 
		{
			sDbTable                = "Rounding";
			sDbNameColumn           = "[Name]";

			sImageName				= Images.RECORD_TIMELOG_ENABLED;

			sDisplayName			= "Rounding";
			sDisplayNamePlural		= "Rounding";
			sDisplayDesc			= "Round time up or down to the nearest interval";

			// Sorting by Name gives the grid and combo lists an alphabetical order by default.
			SelectCommand			= new OleDbCommand("SELECT * FROM Rounding ORDER BY Name", Connection);
			SelectCommand.CommandTimeout = 30;

			DataAdapter.SelectCommand = SelectCommand;

			//-- resource table foreign key relationships
			InterestedTypes = new List<Type>{ typeof(UserSet) };
			

			// Create Update Command object
			UpdateCommand = new OleDbCommand("UPDATE Rounding " +
				"SET Modified = ?, [Name] = ?, Description = ?, Method = ?, Fields = ?, Duration1 = ?, " +
				"Interval1 = ?, Duration2 = ?, Interval2 = ?, Duration3 = ?, Interval3 = ?, Duration4 = ?, Interval4 = ? WHERE (GUID = ?)", Connection);
			// OleDb binds "?" placeholders by position, not by name. The order of these Add calls
			// must match the SET list, with GUID last to fill the WHERE clause; reordering them
			// writes values into the wrong columns.
			UpdateCommand.Parameters.Add( new OleDbParameter("Modified"   , OleDbType.DBTimeStamp, 8, "Modified"));

			UpdateCommand.Parameters.Add( new OleDbParameter("Name"       , OleDbType.VarWChar, 255, "Name") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Method"     , OleDbType.Integer, 4, "Method") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Fields"     , OleDbType.Integer, 4, "Fields") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Duration1"  , OleDbType.Integer, 4, "Duration1") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Interval1"  , OleDbType.Integer, 4, "Interval1") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Duration2"  , OleDbType.Integer, 4, "Duration2") );

			UpdateCommand.Parameters.Add( new OleDbParameter("Interval2"  , OleDbType.Integer, 4, "Interval2") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Duration3"  , OleDbType.Integer, 4, "Duration3") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Interval3"  , OleDbType.Integer, 4, "Interval3") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Duration4"  , OleDbType.Integer, 4, "Duration4") );
			UpdateCommand.Parameters.Add( new OleDbParameter("Interval4"  , OleDbType.Integer, 4, "Interval4") );
			UpdateCommand.Parameters.Add( new OleDbParameter("GUID"       , OleDbType.VarWChar, 255, "GUID") );

			// Create Insert Command object
			InsertCommand = new OleDbCommand("INSERT INTO Rounding " +
				"([GUID], [Created], [Modified], [Name], [Description], [Method], [Fields], [Duration1], [Interval1], [Duration2], [Interval2], [Duration3], [Interval3], [Duration4], [Interval4]) " +
				"VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);

			// As with the update command, the order of parameters must follow the INSERT column
			// list exactly: GUID, Created, Modified, then the rule columns.
			InsertCommand.Parameters.Add( new OleDbParameter("GUID",        OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add( new OleDbParameter("Created",     OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add( new OleDbParameter("Modified",    OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add( new OleDbParameter("Name",        OleDbType.VarWChar, 255, "Name") );
			InsertCommand.Parameters.Add( new OleDbParameter("Description",	OleDbType.VarWChar, 255, "Description") );
			InsertCommand.Parameters.Add( new OleDbParameter("Method",		OleDbType.Integer, 4, "Method") );
			InsertCommand.Parameters.Add( new OleDbParameter("Fields",		OleDbType.Integer, 4, "Fields") );
			InsertCommand.Parameters.Add( new OleDbParameter("Duration1",	OleDbType.Integer, 4, "Duration1") );
			InsertCommand.Parameters.Add( new OleDbParameter("Interval1",	OleDbType.Integer, 4, "Interval1") );
			InsertCommand.Parameters.Add( new OleDbParameter("Duration2",	OleDbType.Integer, 4, "Duration2") );
			InsertCommand.Parameters.Add( new OleDbParameter("Interval2",	OleDbType.Integer, 4, "Interval2") );

			InsertCommand.Parameters.Add( new OleDbParameter("Duration3",	OleDbType.Integer, 4, "Duration3") );
			InsertCommand.Parameters.Add( new OleDbParameter("Interval3",	OleDbType.Integer, 4, "Interval3") );
			InsertCommand.Parameters.Add( new OleDbParameter("Duration4",	OleDbType.Integer, 4, "Duration4") );
			InsertCommand.Parameters.Add( new OleDbParameter("Interval4",	OleDbType.Integer, 4, "Interval4") );
			// Create Delete Command object
			DeleteCommand = new OleDbCommand("DELETE FROM Rounding WHERE ([GUID] = ?)", Connection);
			// Rows are deleted by GUID alone, so the GUID column must be unique for a delete to
			// affect only one profile.
			DeleteCommand.Parameters.Add( new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// The adapter runs these commands when it pushes added, changed or deleted rows back
			// to the table.
			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		/// <summary>
		/// Lets the base class make new sets of the same kind that share this GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new RoundingSet(GlobalVars);
		}

		//------------------------------------------------------------------------------------------------------

		public override void InitRowEnd( ref DataRow NewRow ) 
		{
			String sDateTime = System.DateTime.Now.ToString();

			// Defaults for a new profile: method 0 rounds up and down, and fields 0 rounds only
			// the duration. Duration1 is 0 and Interval1 is 15, so GetMinutesFromDuration returns
			// 15 for any non-negative time. A new rule therefore rounds everything to 15 minutes
			// until more slots are set.
			NewRow["Name"]		 = "Rounding";

			NewRow["Method"]	 = "0";
			NewRow["Fields"]	 = "0";
			NewRow["Duration1"]	 = "0";
			NewRow["Interval1"]	 = "15";
			NewRow["Duration2"]	 = "0";

			NewRow["Interval2"]	 = "0";
			NewRow["Duration3"]	 = "0";
			NewRow["Interval3"]	 = "0";
			NewRow["Duration4"]	 = "0";
			NewRow["Interval4"]	 = "0";
		}

		/// <summary>
		/// Two ids never reach the table: "0" maps to NOROUNDING and null or empty maps to
		/// USEGROUPDEFAULT. These match the values "0" and "" that the record combo box gives those
		/// two entries. Any other id is looked up through a fresh set.
		/// </summary>
		public string QueryRoundingName( string sRoundingId )
		{
			if ( sRoundingId == "0" )
				return NOROUNDING;
			else
			if ( String.IsNullOrEmpty(sRoundingId) )
				return USEGROUPDEFAULT;

			RoundingSet RoundingSet	= new RoundingSet(GlobalVars);
			return RoundingSet.QueryName( sRoundingId );
		}
		
		public bool VerifyRoundingId( string sRoundingId )
		{
			// An empty id can never name a profile, so the lookup is skipped.
			if ( String.IsNullOrEmpty(sRoundingId) )
				return false;

			if ( GetRoundingSet( sRoundingId, false ) == null )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The returned fields keep their defaults (0 minutes, DURATION, UPDOWN) and are not filled
		/// from this record. The caller must set nRoundMinutes before calling RoundsSeconds.
		/// </summary>
		public RoundingVars GetRoundingVars()
		{
			return new RoundingVars();
		}

		public Dictionary<String, String> GetMethodDbValueTranslation()
		{
			// Keys are menu text and values are the codes stored in Method. The codes 0, 1 and 2
			// match RND_UPDOWN's UPDOWN, UPDOWNNOZERO and UP. The first key ends with a space, and
			// any lookup by text must use that exact string.
			Dictionary<String, String> Translation	= new Dictionary<string, string>{
				{"Round up and down ",						"0"},	// note extra spaces in long menu item prot width
				{"Round up and down, but never zero", "1"},
				{"Round up only",							"2"}
			};
			
			return Translation;
		}

		public StandardValuesCollection GetMethodChoices()
		{
			// Each text and code pair becomes a TreeListItem in the order the dictionary
			// enumerates it, so the grid shows the text and keeps the code as the item's Value.
			Dictionary<String, String> choices = GetMethodDbValueTranslation();
			var Translation = choices;
			ArrayList Choices = new ArrayList();

			foreach (var Choice in Translation.Keys)
			{
				var val = Translation[Choice];

				Choices.Add(new TreeListItem(Choice, val));
			}

			return new StandardValuesCollection(Choices);
		}

		public String GetMethodAsString()
		{
			return GetItemChoiceAsText(GetMethodChoices(), "Method", "Round up and down");
		}

		public int GetMethod()
		{
			return GetValueAsInt("Method");
		}

		/// <summary>
		/// A null input leaves the column alone. A TreeListItem gives its Value, the stored code,
		/// and a string is stored as it stands. Any other type rewrites the current value
		/// unchanged.
		/// </summary>
		public void SetMethod( Object obj )
		{
			if ( obj == null )
				return;

			String sValue				= this.GetValue("Method");

			if ( obj is TreeListItem )
			{
				sValue					= ((TreeListItem)obj).Value.ToString();
			}
			else
			if ( obj is String )
			{
				sValue					= (string)obj;
			}

			this.SetValue("Method", sValue);
		}

		public void SetMethodUpdate( Object obj )
		{
			int nOri				= this.GetMethod();
			this.SetMethod( obj );
			int nNew				= this.GetMethod();
		}

		public Dictionary<String, String> GetFieldsDbValueTranslation()
		{
			// The codes 0 and 1 match RND_FIELD's DURATION and STARTSTOP. The first key ends with
			// a space, just as the method table's does.
			Dictionary<String, String> Translation	= new Dictionary<string, string>{
				{"Round duration field only ",				"0"},
				{"Round duration and date fields", "1"}
			};
			
			return Translation;
		}

		public StandardValuesCollection GetFieldsChoices()
		{
			// Builds the same kind of text and code TreeListItem list as GetMethodChoices, this
			// time for the Fields column.
			Dictionary<String, String> choices = GetFieldsDbValueTranslation();
			var Translation = choices;
			ArrayList Choices = new ArrayList();

			foreach (var Choice in Translation.Keys)
			{
				var val = Translation[Choice];

				Choices.Add(new TreeListItem(Choice, val));
			}

			return new StandardValuesCollection(Choices);
		}

		public String GetFieldsAsString()
		{
			return GetItemChoiceAsText(GetFieldsChoices(), "Fields", "Round duration field only");
		}

		public int GetFields()
		{
			return GetValueAsInt("Fields");
		}

		/// <summary>
		/// Works like SetMethod: null does nothing, a TreeListItem gives its Value, a string is
		/// stored as it is, and other types keep the current value.
		/// </summary>
		public void SetFields( Object obj )
		{
			if ( obj == null )
				return;

			String sValue				= this.GetValue("Fields");

			if ( obj is TreeListItem )
			{
				sValue					= ((TreeListItem)obj).Value.ToString();
			}
			else
			if ( obj is String )
			{
				sValue					= (string)obj;
			}

			this.SetValue("Fields", sValue);
		}

		public void SetFieldsUpdate( Object obj )
		{
			int nOri				= this.GetFields();
			this.SetFields( obj );
			int nNew				= this.GetFields();
		}

		public double GetHoursValueByDbColumn( String sDbColumn )
		{
			// Duration columns hold seconds. For example, 5400 stored gives 1.5 hours.
			return (GetValueAsDouble( sDbColumn ) / 3600);
		}

		public String GetHoursValueByDbColumnAsString( String sDbColumn )
		{
			double dVal			= GetHoursValueByDbColumn( sDbColumn );
			// A zero or negative duration means the slot has no upper bound, which matches how
			// GetMinutesFromDuration treats 0. A positive one is shown with two decimals, so 5400
			// seconds gives "1.50".
			if ( dVal <= 0 )
				return "[No limit]";
			return dVal.ToString("F2");
		}
		
		public void SetHoursValueByDbColumn( String sDbColumn, Object obj )
		{
			if ( obj == null )
				return;

			// Starts from the current column text, so an object of any other type rewrites the
			// existing value after a round trip through the conversion below.
			String sNewHours				= GetValue(sDbColumn);

			if ( obj is TreeListItem )
			{
				sNewHours					= ((TreeListItem)obj).Value.ToString();
			}
			else
			if ( obj is String )
			{
				sNewHours					= (String)obj;
			}
			else
			if (obj is double)
			{
				sNewHours					= ((double)obj).ToString();
			}
			else
			if (obj is int)
			{
				sNewHours					= ((int)obj).ToString();
			}

			// Hours become whole seconds by truncation: "1.5" gives 5400 and "0.01" gives 36. Any
			// input under 1/3600 hour becomes 0, which reads as "[No limit]".
			int nNewSeconds					= (int)(Globals.StringToDouble(sNewHours) * 3600.0);
			this.SetValue( sDbColumn, (long)nNewSeconds );
		}

		public void SetHoursValueByDbColumnUpdate( String sDbColumn, Object obj )
		{
			double dOriHours		= this.GetHoursValueByDbColumn( sDbColumn );
			this.SetHoursValueByDbColumn( sDbColumn, obj );
			double dNewHours		= this.GetHoursValueByDbColumn( sDbColumn);
		}

        // -----------------------------------------------

        public int GetMinutesValueByDbColumn( String sDbColumn )
        {
            // Interval columns hold minutes directly, with no scaling, unlike the duration
            // columns.
            return GetValueAsInt(sDbColumn);
        }

        public String GetMinutesValueByDbColumnAsString( String sDbColumn )
        {
            return GetMinutesValueByDbColumn(sDbColumn).ToString();
        }

        public void SetMinutesValueByDbColumn( String sDbColumn, Object obj )
        {
            if (obj == null)
                return;

            // Uses the same type dispatch as SetHoursValueByDbColumn. Other types keep the current
            // value.
            String sNewMinutes = GetValue(sDbColumn);

            if (obj is TreeListItem)
            {
                sNewMinutes = ((TreeListItem)obj).Value.ToString();
            }
            else
            if (obj is String)
            {
                sNewMinutes = (String)obj;
            }
            else
            if (obj is double)
            {
                sNewMinutes = ((double)obj).ToString();
            }
            else
            if (obj is int)
            {
                sNewMinutes = ((int)obj).ToString();
            }

            // The parsed number is stored as minutes without conversion. For example, "15" is
            // stored as 15.
            int nNewMinutes = Globals.StringToLong(sNewMinutes);
            this.SetValue(sDbColumn, (long)nNewMinutes);
		}

        public void SetMinutesValueByDbColumnUpdate( String sDbColumn, Object obj )
        {
            int dOriMinutes = this.GetMinutesValueByDbColumn(sDbColumn);
            this.SetMinutesValueByDbColumn(sDbColumn, obj);
            int dNewMinutes = this.GetMinutesValueByDbColumn(sDbColumn);
        }

		/// <summary>
		/// Slot 1 is always editable, since the HasColumn result is not used.
		/// </summary>
		bool IsSlot1Enabled()
		{
			HasColumn("Duration1");
			return true;
		}

		bool IsSlot2Enabled()
		{
			// If the previous duration column is missing, the slot counts as enabled. Otherwise
			// slot n is editable only when every earlier slot has a positive duration. For
			// example, Duration1 = 2h and Duration2 = 0 make slot 2 editable and slots 3 and 4
			// read-only.
			if (!HasColumn("Duration1"))
				return true;
			return IsSlot1Enabled() && (GetHoursValueByDbColumn("Duration1") > 0);
		}

		bool IsSlot3Enabled()
		{
			if (!HasColumn("Duration2"))
				return true;
			return IsSlot2Enabled() && (GetHoursValueByDbColumn("Duration2") > 0);
		}

		bool IsSlot4Enabled()
		{
			if (!HasColumn("Duration3"))
				return true;
			return IsSlot3Enabled() && (GetHoursValueByDbColumn("Duration3") > 0);
		}

        /// <summary>
        /// Chooses the rounding interval for a length of time. Negative hours fall back to slot 1's
        /// interval.
        /// </summary>
        public long GetMinutesFromDuration( double dHours )
        {
            if (dHours < 0.0)
                return GetMinutesValueByDbColumn("Interval1");

            double dHours1 = GetHoursValueByDbColumn("Duration1");
            double dHours2 = GetHoursValueByDbColumn("Duration2");
            double dHours3 = GetHoursValueByDbColumn("Duration3");
            double dHours4 = GetHoursValueByDbColumn("Duration4");

            int nMinutes1 = GetMinutesValueByDbColumn("Interval1");
            int nMinutes2 = GetMinutesValueByDbColumn("Interval2");
            int nMinutes3 = GetMinutesValueByDbColumn("Interval3");
            int nMinutes4 = GetMinutesValueByDbColumn("Interval4");

            // Slots are tried in order, and the first one whose duration is 0 (open-ended) or at
            // or above the hours wins. The bound is inclusive. Example: D1 = 1h/I1 = 6, D2 = 4h/I2
            // = 15 and D3 = 0/I3 = 30 give 6 for 0.5h or exactly 1h, 15 for 3h, and 30 for 10h.
            if ((dHours1 == 0) || (dHours <= dHours1))
                return nMinutes1;
            if ((dHours2 == 0) || (dHours <= dHours2))
                return nMinutes2;
            if ((dHours3 == 0) || (dHours <= dHours3))
                return nMinutes3;
            if ((dHours4 == 0) || (dHours <= dHours4))
                return nMinutes4;

            // Reached only when all four durations are positive and the hours exceed Duration4.
            // The result is 0 minutes.
            return 0;
        }
        //-----------------------------------------------------------------------
        // menu items

        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems( BaseDataSet SelectedRecordset, AppContext AppContext ) 
		{
			List<MenuCmdItem> Items			= new List<MenuCmdItem>();

			// With no current record there is nothing to act on, so no items are offered.
			if (!HasRecord())
				return Items;

			bool bSelectedRecordsetIsRecordingSet;
			if (SelectedRecordset != null)
				bSelectedRecordsetIsRecordingSet	= SelectedRecordset.sDbTable.ToLower() == "rounding";
			else
				bSelectedRecordsetIsRecordingSet	= false;

			// top level

			MenuCmdItem rootmenuitem			= new MenuCmdItem("Rounding rules: " + GetName(), 
				Images.RECORD_TIMELOG_ENABLED,null,null,null,null);
			
			// Properties and Delete both carry the selected recordset and this set, and Delete
			// also carries a yes or no confirmation that names the profile.
			rootmenuitem.Items.Add( new MenuCmdItem("Properties" , Images.PROPERTIES_ENABLED,
				SelectedRecordset, this, null, null) );

			rootmenuitem.Items.Add( new MenuCmdItem("Delete" , 
				Images.DELETE, SelectedRecordset, this, 
				Prompt.SimpleYesNoConfirmation("Delete Rounding Rules",
					"Are you sure you want to delete the rounding rules?"
					+ "\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\n"
					+ "Do you wish to proceed?" ),  
				null) );

				Items.Add( rootmenuitem );

            //------------------------------------
            // add the BaseDataSet menu items
            List<MenuCmdItem> basemenus = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // The base items follow a "-" separator, which is added only when the base returns at
            // least one item. This avoids a trailing separator.
            if (basemenus != null)
            {
                if (basemenus.Count > 0)
                {

                    Items.Add(new MenuCmdItem("-", "", null, null, null, null));
                    Items.AddRange(basemenus);

                }
            }

            return Items;
		}


        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            // Profiles offer no commands when no record is selected.
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            return Items;
        }

        public override void PerformMenuItem( String sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out String sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem )
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

			String sRecGuid				= GetGUID();

            // The base call must assign both out parameters, so the values set above are always
            // replaced by the ones it returns.
            base.PerformMenuItem( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
		}

        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
			GridColumns gridColumns			= base.InitializeGridColumns(Options);
			// Sorts grid rows by the table-qualified Name column in ascending order.
			gridColumns.sSortDbColumn		= "Rounding.[Name]";
			gridColumns.bSortAscending		= true;

            return gridColumns;
        }

		public override List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
		{
			// Grid columns come from the same descriptors that GetPropertyDescriptors builds, so
			// the two lists stay in step.
			return CreateGridColumnsFromPropertyDescriptors();
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> GridColumns				= base.GetDefaultGridColumns( DisplayOptions, AllGridColumns );
			
			// The default view adds Name and Description to whatever the base picks.
			FindAndAddGridColumnByDbColumn( AllGridColumns, GridColumns, "Name" );
			FindAndAddGridColumnByDbColumn( AllGridColumns, GridColumns, "Description" );
			
			//------------------------------------------

			return GridColumns;
		}

		public override object GetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn )
		{
			switch ( sDbColumn )
			{
				
				case "Method_Property":
					// Method and Fields return a TreeListItem of display text and stored code so
					// the value matches an entry from GetMethodChoices or GetFieldsChoices.
					return new TreeListItem(GetMethodAsString(), GetValue("Method"));

				case "Fields_Property":
					return new TreeListItem(GetFieldsAsString(), GetValue("Fields"));

                case "Duration1_Property":
                    if (!IsSlot1Enabled())
                        return "NA";
                    // Durations are shown in hours and intervals in minutes. A slot that
                    // IsSlotNEnabled rejects shows "NA" instead of its stored value. Slot 1 never
                    // does.
                    return GetHoursValueByDbColumnAsString("Duration1");

                case "Duration2_Property":
                    if (!IsSlot2Enabled())
                        return "NA";
					return GetHoursValueByDbColumnAsString("Duration2");

                case "Duration3_Property":
                    if (!IsSlot3Enabled())
                        return "NA";
					return GetHoursValueByDbColumnAsString("Duration3");

                case "Duration4_Property":
                    if (!IsSlot4Enabled())
                        return "NA";
					return GetHoursValueByDbColumnAsString("Duration4");

                case "Interval1_Property":
                    if (!IsSlot1Enabled())
                        return "NA";
					return GetMinutesValueByDbColumnAsString("Interval1");

                case "Interval2_Property":
                    if (!IsSlot2Enabled())
                        return "NA";
					return GetMinutesValueByDbColumnAsString("Interval2");

                case "Interval3_Property":
                    if (!IsSlot3Enabled())
                        return "NA";
					return GetMinutesValueByDbColumnAsString("Interval3");

                case "Interval4_Property":
                    if (!IsSlot4Enabled())
                        return "NA";
					return GetMinutesValueByDbColumnAsString("Interval4");

				default:
					// Name, Description and any other key fall through to the base class.
					return base.GetPropertyObjectValue( DisplayOptions, sDbColumn );
			}
		}

		public override void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn, Object obj )
		{
			// Each "_Property" key goes to a converter: durations turn hours into seconds,
			// intervals are stored as minutes, and Method and Fields store codes.
			switch ( sDbColumn )
			{
				
				case "Method_Property":
					SetMethodUpdate( obj );
					break;

				case "Fields_Property":
					SetFieldsUpdate( obj );
					break;

                case "Duration1_Property":
					SetHoursValueByDbColumnUpdate( "Duration1", obj );
					break;

                case "Duration2_Property":
					SetHoursValueByDbColumnUpdate( "Duration2", obj );
					break;

                case "Duration3_Property":
					SetHoursValueByDbColumnUpdate( "Duration3", obj );
					break;

                case "Duration4_Property":
					SetHoursValueByDbColumnUpdate( "Duration4", obj );
					break;

                case "Interval1_Property":
					SetMinutesValueByDbColumnUpdate( "Interval1", obj );
					break;

                case "Interval2_Property":
					SetMinutesValueByDbColumnUpdate( "Interval2", obj );
					break;

                case "Interval3_Property":
					SetMinutesValueByDbColumnUpdate( "Interval3", obj );
					break;

                case "Interval4_Property":
					SetMinutesValueByDbColumnUpdate( "Interval4", obj );
					break;

				default:
					base.SetPropertyObjectValue( DisplayOptions, sDbColumn, obj );
					break;
			}
		}
		
		public override StandardValuesCollection GetPropertyComboBoxListChoices( string sDbColumn, bool bAddAllOption, bool bAddNoneOption )
		{
			switch( sDbColumn )
			{
				
				case "Method_Property":
					// Method and Fields get their fixed code lists.
					return GetMethodChoices();

				case "Fields_Property":
					return GetFieldsChoices();

				default:
					// Any other column gets a list of profile records with two entries put in
					// front. The second insert at index 0 places USEGROUPDEFAULT ("") first and
					// NOROUNDING ("0") second, ahead of the records.
					List<TreeListItem> Choices			= BuildArrayListByFolder( null, 0, false, false );
					Choices.Insert( 0, new TreeListItem(NOROUNDING, "0", Images.GetImageStatic(Images.DELETE)) );
					Choices.Insert( 0, new TreeListItem(USEGROUPDEFAULT, "", Images.GetImageStatic(Images.RECORD_USER_WORKGROUP)) );
					return new StandardValuesCollection( Choices );

			}
		}

		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			// Each descriptor pairs a label with a key. The "_Property" keys send reads and writes
			// through this class's switch statements, while plain keys go to the base.
			List<RecordsetPropertyDescriptor> Properties	= base.GetPropertyDescriptors();
			
			Properties.Add( new RecordsetPropertyDescriptor(this,
				"Name",
				"Name",
				new Attribute[]{
					new CategorySorterAttribute(              "Name and Description", 1, 6), 
					new DescriptionAttribute(                 "Job name" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1)} ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"Description",
				"Description",
				new Attribute[]{
					new CategorySorterAttribute(              "Name and Description", 1, 6), 
					new DescriptionAttribute(                 "Notes about this rounding profile" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2)} ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"Method",
				"Method_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Rounding", 2, 6), 
					new DescriptionAttribute(                 "How rounding occurs, up or down" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1)} ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"Fields",
				"Fields_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Rounding", 2, 6), 
					new DescriptionAttribute(                 "Which fields are affected by rounding" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2)} ) );

			// ReadOnly is fixed from the slot chain when the descriptor is built, so editing
			// Duration1 does not unlock slot 2 until the descriptors are built again.
			Properties.Add( new RecordsetPropertyDescriptor(this,
				"1. Hours less than",
				"Duration1_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 1", 3, 6), 
					new DescriptionAttribute(                 "Rule for hours less than this value" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1),
					new ReadOnlyAttribute(!IsSlot1Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"1. Round to minutes",
				"Interval1_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 1", 3, 6), 
					new DescriptionAttribute(                 "Round time to minutes for this segment of time" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2),
					new ReadOnlyAttribute(!IsSlot1Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"2. Hours less than",
				"Duration2_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 2", 4, 6), 
					new DescriptionAttribute(                 "Rule for hours less than this value" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1),
					new ReadOnlyAttribute(!IsSlot2Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"2. Round to minutes",
				"Interval2_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 2", 4, 6), 
					new DescriptionAttribute(                 "Round time to minutes for this segment of time" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2),
					new ReadOnlyAttribute(!IsSlot2Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"3. Hours less than",
				"Duration3_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 3", 5, 6), 
					new DescriptionAttribute(                 "Rule for hours less than this value" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1),
					new ReadOnlyAttribute(!IsSlot3Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"3. Round to minutes",
				"Interval3_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 3", 5, 6), 
					new DescriptionAttribute(                 "Round time to minutes for this segment of time" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2),
					new ReadOnlyAttribute(!IsSlot3Enabled()) } ) );

			// Slot 4 uses the same category sort index (5) as slot 3.
			Properties.Add( new RecordsetPropertyDescriptor(this,
				"4. Hours less than",
				"Duration4_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 4", 5, 6), 
					new DescriptionAttribute(                 "Rule for hours less than this value" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(1),
					new ReadOnlyAttribute(!IsSlot4Enabled()) } ) );

			Properties.Add( new RecordsetPropertyDescriptor(this,
				"4. Round to minutes",
				"Interval4_Property",
				new Attribute[]{
					new CategorySorterAttribute(              "Duration Slot 4", 5, 6), 
					new DescriptionAttribute(                 "Round time to minutes for this segment of time" ),
					new BrowsableAttribute( true ),
					new PropertyOrderAttribute(2),
					new ReadOnlyAttribute(!IsSlot4Enabled()) } ) );

			
			return Properties;
		}
	}

	//---------------------------------------------------
	//---------------------------------------------------

	public class RoundingVars
	{
		/// <summary>
		/// These values match the codes in GetFieldsDbValueTranslation.
		/// </summary>
		public enum RND_FIELD
		{
			DURATION = 0,
			STARTSTOP = 1,
		}
		/// <summary>
		/// These values match the codes in GetMethodDbValueTranslation.
		/// </summary>
		public enum RND_UPDOWN
		{
			UPDOWN = 0,
			UPDOWNNOZERO = 1,
			UP = 2,
		}

		/// <summary>
		/// The interval in minutes that RoundsSeconds rounds to. It must be set before rounding.
		/// </summary>
		public int nRoundMinutes;
		public RND_FIELD nRoundField;
		public RND_UPDOWN nRoundUpDown;

		public int RoundsSeconds(int iRndSeconds) 
		{
			// Zero stays zero, so the UP and UPDOWNNOZERO rules never raise an empty time.
			if (iRndSeconds == 0)
				return 0;

			int nSeconds = nRoundMinutes * 60;
			int nHalfSeconds = nSeconds/2;

			// UP adds one step less a second, and the other methods add half a step. With 15
			// minutes (900s), UPDOWN turns 500 into 950, and UP turns 100 into 999.
			iRndSeconds += nRoundUpDown == RND_UPDOWN.UP ? (nSeconds-1) : nHalfSeconds;
			double dSeconds = (double)iRndSeconds / (double)nSeconds;
			// The int cast truncates toward zero, which floors positive values: 950/900 gives 1,
			// so the result is 900, and 850/900 gives 0.
			dSeconds = (int)dSeconds;
			iRndSeconds = (int)(nSeconds * dSeconds);
			// A positive input that rounds down to 0 is raised to one full step for UP and
			// UPDOWNNOZERO. For example, 400s gives 900, while UPDOWN leaves it at 0.
			if ( iRndSeconds == 0 )
			{
				if ((nRoundUpDown == RND_UPDOWN.UP) || (nRoundUpDown == RND_UPDOWN.UPDOWNNOZERO))
					iRndSeconds = nSeconds;
			}
			// Negative results are clamped to 0. For example, UPDOWN turns -2000 into -1550, which
			// truncates to -1 step, -900, and then becomes 0.
			if (iRndSeconds < 0)
				iRndSeconds = 0;

			return iRndSeconds;
		}
	}
}
