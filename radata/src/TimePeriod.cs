using System.Collections;

namespace radata {
	/// the reason for this class: Add the task list to the period
	/// so that the progress gants and critical reports have task
	/// data to work with.
	public class TimePeriod : cysafen.TimePeriod {
		/// <summary>
		/// Untyped and created empty, so every element must be cast by whoever reads it. No null
		/// check is needed.
		/// </summary>
		public ArrayList Tasks = new ArrayList();

		public TimePeriod( cysafen.GlobalVars gv ) : base( gv ) {}

	} // public class TimePeriod
} // namespace radata
