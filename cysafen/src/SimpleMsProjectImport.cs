using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace cysafen
{
    /// <summary>
    /// Reads an MS Project XML file (as SimpleMsProjectExport or MS Project writes it) into a
    /// FenmeNex project without the MS Project program, the way MsProject.cs imports an .mpp file:
    /// summary tasks become subprojects, the other tasks become project tasks under them, and the
    /// predecessor links are set once every task is saved. Records found by their MS Project UID
    /// in the project are updated, so importing the same file again does not duplicate them.
    /// </summary>
    public class SimpleMsProjectImport
    {
        public GlobalVars GlobalVars = null;
        public int ImportedTasks = 0;

        public SimpleMsProjectImport(GlobalVars gv)
        {
            if (gv == null) throw (new System.Exception("SimpleMsProjectImport ctor GlobalVars is null"));
            GlobalVars = gv;
        }

        public bool ImportFromFile(string sPathname, string sProjectId, ref string sError)
        {
            byte[] Data;
            try
            {
                Data = File.ReadAllBytes(sPathname);
            }
            catch (Exception e)
            {
                sError = "Cannot read the file:\r\n\r\n" + sPathname + "\r\n\r\n" + e.Message;
                return false;
            }
            return ImportFromBytes(Data, sProjectId, ref sError);
        }

        public bool ImportFromBytes(byte[] Data, string sProjectId, ref string sError)
        {
            ImportedTasks = 0;
            if (Data == null || Data.Length == 0)
            {
                sError = "The MS Project XML file is empty.";
                return false;
            }
            BaseDataSet bds = new BaseDataSet(GlobalVars);
            ProjectSet Project = string.IsNullOrEmpty(sProjectId) ? null : bds.GetProjectSet(sProjectId, false);
            if (Project == null)
            {
                sError = "The project to import into was not found.";
                return false;
            }

            XDocument Doc;
            try
            {
                using (MemoryStream Stream = new MemoryStream(Data))
                    Doc = XDocument.Load(Stream);
            }
            catch (XmlException e)
            {
                sError = "This is not an MS Project XML file: " + e.Message;
                return false;
            }
            XNamespace ns = Doc.Root.Name.Namespace;
            XElement TasksNode = Doc.Root.Element(ns + "Tasks");
            if (Doc.Root.Name.LocalName != "Project" || TasksNode == null)
            {
                sError = "This is not an MS Project XML file: it has no Project/Tasks.";
                return false;
            }

            string sDefaultCategoryId = new CategorySet(GlobalVars).QueryDefaultCategoryId();
            // Subproject id of the latest summary task at each outline level: the parent of a task
            // one level deeper.
            Dictionary<int, string> ParentIdByLevel = new Dictionary<int, string>();
            Dictionary<int, string> TaskIdByUid = new Dictionary<int, string>();
            List<XElement> LinkedTasks = new List<XElement>();
            int nOrder = 1;

            foreach (XElement Task in TasksNode.Elements(ns + "Task"))
            {
                int nUid = (int)GetLong(Task, ns, "UID");
                int nLevel = (int)GetLong(Task, ns, "OutlineLevel");
                // UID 0 / level 0 is the project summary task: the project itself.
                if (nUid <= 0 || nLevel <= 0)
                    continue;
                string sParentId = "";
                if (nLevel > 1)
                    ParentIdByLevel.TryGetValue(nLevel - 1, out sParentId);
                string sName = GetText(Task, ns, "Name");

                if (GetLong(Task, ns, "Summary") != 0)
                {
                    SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                    string sSubprojectId = SubprojectSet.QueryByMsTask(nUid, sProjectId);
                    if (string.IsNullOrEmpty(sSubprojectId))
                        sSubprojectId = SubprojectSet.CreateRecord();
                    SubprojectSet.SetValue("Name", sName);
                    SubprojectSet.SetValue("ProjectUID", sProjectId);
                    SubprojectSet.SetValue("MSTaskUID", nUid.ToString());
                    SubprojectSet.SetValue("ParentUID", sParentId ?? "");
                    SubprojectSet.SetValue("Description", GetText(Task, ns, "Notes"));
                    SubprojectSet.SetValue("Active", "1");
                    SubprojectSet.SetValue("Order", (Int64)nOrder++);
                    SubprojectSet.Update();
                    ParentIdByLevel[nLevel] = sSubprojectId;
                    ImportedTasks++;
                    continue;
                }

                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                string sTaskId = ProjectTaskSet.QueryByMsTask(nUid, sProjectId);
                if (string.IsNullOrEmpty(sTaskId))   // Not already in the database?
                {
                    sTaskId = ProjectTaskSet.CreateRecord();
                    ProjectTaskSet.CopyValuesFromRecordset(Project);
                    ProjectTaskSet.SetValue("CategoryID", sDefaultCategoryId);
                }
                ProjectTaskSet.SetValue("Name", sName);
                ProjectTaskSet.SetValue("ID", GetText(Task, ns, "ID"));
                ProjectTaskSet.SetValue("MSTaskID", nUid.ToString());
                ProjectTaskSet.SetValue("Description", GetText(Task, ns, "Notes"));
                ProjectTaskSet.SetValue("SubsystemID", sParentId ?? "");
                ProjectTaskSet.SetValue("OutlineLevel", (long)nLevel);
                ProjectTaskSet.SetStartDateNoUpdate(GetDate(Task, ns, "Start"));
                ProjectTaskSet.SetFinishDateNoUpdate(GetDate(Task, ns, "Finish"));
                ProjectTaskSet.SetDueDateNoUpdate(GetDate(Task, ns, "Finish"));
                string sDuration = GetText(Task, ns, "Duration");
                ProjectTaskSet.SetDurationNoUpdate(string.IsNullOrEmpty(sDuration) ? 0 : XmlConvert.ToTimeSpan(sDuration).TotalHours);
                ProjectTaskSet.SetValue("PercentComplete", GetLong(Task, ns, "PercentComplete"));
                ProjectTaskSet.UpdateRemainingDuration();
                ProjectTaskSet.Update();
                TaskIdByUid[nUid] = sTaskId;
                if (Task.Element(ns + "PredecessorLink") != null)
                    LinkedTasks.Add(Task);
                ImportedTasks++;
            }

            // Links are set after every task is saved, because a predecessor may come later in
            // the file than its successor.
            foreach (XElement Task in LinkedTasks)
            {
                string sSuccessorId = TaskIdByUid[(int)GetLong(Task, ns, "UID")];
                foreach (XElement Link in Task.Elements(ns + "PredecessorLink"))
                {
                    string sPredecessorId;
                    if (!TaskIdByUid.TryGetValue((int)GetLong(Link, ns, "PredecessorUID"), out sPredecessorId))
                        continue;   // a summary task or a task of another project
                    ProjectTaskSet Predecessor = new ProjectTaskSet(GlobalVars);
                    ProjectTaskSet Successor = new ProjectTaskSet(GlobalVars);
                    if (Predecessor.QueryById(sPredecessorId) != 1 || Successor.QueryById(sSuccessorId) != 1)
                        continue;
                    Predecessor.LinkToSuccessor(Successor);
                    // Type: 0 FF, 1 FS, 2 SF, 3 SS. LinkLag is in tenths of a minute, with 8-hour days.
                    string sLinkType = new string[] { "FF", "FS", "SF", "SS" }[Math.Max(0, Math.Min(3, (int)GetLong(Link, ns, "Type", 1)))];
                    double dLagDays = GetLong(Link, ns, "LinkLag") / 4800.0;
                    if (sLinkType != "FS" || dLagDays != 0)
                        Predecessor.SetSuccessorLinkType(Successor, sLinkType, dLagDays);
                }
            }

            // Refresh the project to show the imported data
            bds.GetGlobalProjectSet(true);
            bds.GetGlobalSubprojectSet(true);
            return true;
        }

        private static string GetText(XElement Node, XNamespace ns, string sName)
        {
            XElement Child = Node.Element(ns + sName);
            return Child == null ? "" : Child.Value;
        }

        private static long GetLong(XElement Node, XNamespace ns, string sName, long lDefault = 0)
        {
            long lValue;
            return long.TryParse(GetText(Node, ns, sName), out lValue) ? lValue : lDefault;
        }

        // A missing date gives DateTime.MinValue, which the Set...DateNoUpdate methods store as empty.
        private static DateTime GetDate(XElement Node, XNamespace ns, string sName)
        {
            string sValue = GetText(Node, ns, sName);
            return string.IsNullOrEmpty(sValue) ? DateTime.MinValue : XmlConvert.ToDateTime(sValue, XmlDateTimeSerializationMode.Unspecified);
        }
    }
}
