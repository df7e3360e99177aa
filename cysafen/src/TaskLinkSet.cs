namespace cysafen
{
	// Task links (successor/predecessor) are stored in ProjectTasks.Successors/Predecessors; this
	// holds the link types they carry.
	public static class TaskLinkSet
	{
		public static class DependencyTypes
		{
			public const string FS = "FS";	// finish-to-start
			public const string SS = "SS";	// start-to-start
			public const string FF = "FF";	// finish-to-finish
			public const string SF = "SF";	// start-to-finish
			public const string AL = "AL";	// ties start and finish (counts as SS and FF, see ProjectTaskSet.Edits.cs)
		}
	}
}
