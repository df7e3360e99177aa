// Stand-in for the MS Project object model that cysafen's MsProject.cs drives through COM
// (Microsoft.Office.Interop.MSProject: Application, Project, Tasks, Task, TimeScaleValues,
// TimeScaleValue; the enums, Assignment(s), Resource(s) and Projects are in
// cysafen/src/Microsoft/Office/Interop/MSProject/MSProjectOM.cs). MS Project is a Windows host
// program that is not installed here: creating the Application fails as COM does when the class
// is not registered, so MsProject.TryLaunchProject reports the error and the import/export of
// .mpp files stops there. The MS Project XML import/export (SimpleMsProjectExport/Import) does
// not need the program. Called members only.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.MSProject
{
	public class Application
	{
		const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

		public Application()
		{
			throw new COMException("MS Project is not installed (class not registered).", REGDB_E_CLASSNOTREG);
		}

		public bool Visible { get; set; }
		public bool DisplayAlerts { get; set; }
		public Projects Projects { get; }
		public Project ActiveProject { get; }

		public void Quit(PjSaveType SaveChanges) { }

		public bool FileOpenEx(object Name, object ReadOnly, object arg3, object arg4, object arg5, object arg6,
			object arg7, object arg8, object arg9, object arg10, object arg11, PjPoolOpen Pool, object arg13,
			object arg14, object arg15, object arg16, object arg17)
		{
			return false;
		}

		public void FileCloseEx(PjSaveType Save, object arg2, object arg3) { }
	}

	public interface Project
	{
		Tasks Tasks { get; }
		Resources Resources { get; }
		void SaveAs(object Name, PjFileFormat Format);
	}

	public interface Tasks : IEnumerable
	{
		Task Add(object Name = null, object Before = null);
	}

	public interface Task
	{
		int ID { get; }
		int UniqueID { get; }
		string Guid { get; }
		string Name { get; set; }
		string Notes { get; set; }
		string WBS { get; }
		short OutlineLevel { get; set; }
		bool Summary { get; }
		bool Milestone { get; set; }
		System.DateTime Start { get; set; }
		System.DateTime Finish { get; set; }
		double Work { get; set; }
		double Cost { get; }
		string ResourceNames { get; set; }
		string Text1 { get; set; }
		string Text2 { get; set; }
		string Text3 { get; set; }
		string Text25 { get; set; }
		Task OutlineParent { get; }
		Tasks OutlineChildren { get; }
		Tasks PredecessorTasks { get; }
		Tasks SuccessorTasks { get; }
		Assignments Assignments { get; }
		Resources Resources { get; }
		void LinkSuccessors(object Tasks, PjTaskLinkType Link, object Lag);
	}

	public interface TimeScaleValues : IEnumerable
	{
		int Count { get; }
		TimeScaleValue Add(object Value, object StartPosition = null);
	}

	public interface TimeScaleValue
	{
		object Value { get; set; }
		void Delete();
	}
}
