/*
 * Declares four field-only data classes with no methods: a named item with level, order and
 * per-item flags, an outline row, an outline resource and a recorded outline change. Most string
 * fields start as empty strings rather than null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime;
using System.Text.Json;
using Renci.SshNet;
using OpenAI;
using OpenAI.Audio;

namespace cysafen
{
  public class NestedNameItem
  {
    public string Name = "";
    public int Level;
    public int Order;
    public bool IsSubproject;
    public bool bExists;
    public string sCurrentRecordId = "";
    public int CurrentLevel;
    public int CurrentOrder;
    public string sChanges = "";
    /// <summary>
    /// Nullable, so a missing duration or start date stays distinct from zero or the default date.
    /// </summary>
    public double? DurationHours;
    public DateTime? StartDate;
    /// <summary>
    /// No initializer, so this list and ParentGroupName stay null until assigned.
    /// </summary>
    public List<string> AssignedUsernames;
    public bool ForceCreateUser;
    public int? UserResourceType;
    public string ParentGroupName;
    public bool ForceCreateGroup;
  }

  public class ProjectOutlineRow
  {
    public int Level;
    public string RowKey = "";
    public string Id = "";
    /// <summary>
    /// A row created without a kind has the kind "task".
    /// </summary>
    public string Kind = "task";
    public string Name = "";
    public double? DurationHours;
    /// <summary>
    /// Held as text here, unlike the nullable DateTime StartDate on NestedNameItem.
    /// </summary>
    public string StartDate = "";
    public string ResourceIds = "";
    public string ResourceNames = "";
    public string PendingUserTags = "";
    public string UnresolvedResourceNames = "";
    public string OriginalName = "";
    public bool StartReadOnly;
    public bool RenameInferred;
  }

  public class ProjectOutlineResource
  {
    public string Id = "";
    public string Name = "";
    public string Fullname = "";
    public string EmployeeNum = "";
    public bool IsGroup;
    /// <summary>
    /// A new resource counts as active unless set otherwise.
    /// </summary>
    public bool IsActive = true;
  }

  public class ProjectOutlineChange
  {
    public string Action = "";
    public string Kind = "";
    public string RowKey = "";
    public string Id = "";
    public string Name = "";
    public string OldName = "";
    public int TimeLogCount;
    public bool Inferred;
    public string Detail = "";
  }
}
