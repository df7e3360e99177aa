/*
 * Assigns Gantt bars to lanes so that bars sharing a lane never overlap in time, and keeps a bar's
 * finish from falling before its start. Each bar is a GanttObject whose fields are all strings, so
 * dates go through Globals.StringToDateTime and lane numbers through Globals.StringToLong.
 * AddToUnusedLane is the entry point: it asks DatesInLaneIntersect about each lane in turn, which
 * collects that lane's bars with GetGanttObjectsByLane and tests each one with DatesIntersect. The
 * lane list is an untyped ArrayList that these methods share and that AddToUnusedLane grows.
 */
using System;
using System.Collections;

namespace cysafen
{
	public class GanttObject
	{
		public string GUID { get; set; } = null;
		public string Name { get; set; } = null;
		public string ParentName { get; set; } = null;
		public string Hours { get; set; } = null;
		public string CalendarDays { get; set; } = null;
		public string Start { get; set; } = null;
		public string Finish { get; set; } = null;
		public string Percent { get; set; } = null;
		public string Summary { get; set; } = null;
		public string Milestone { get; set; } = null;
		public string DbTable { get; set; } = null;
		public string HtmlColor { get; set; } = null;
		public string Lane { get; set; } = null;
		public string Successors { get; set; } = null;
		public string Predecessors { get; set; } = null;
		public string SuccessorNames { get; set; } = null;
		public string PredecessorNames { get; set; } = null;
		public string ToolTip { get; set; } = null;
		public string TableName { get; set; } = null;
		public string DataType { get; set; } = null;
		public string End { get; set; } = null;
		public string IsCriticalPath { get; set; } = null;
		public string TotalFloat { get; set; } = null;
		public string ResourceNames { get; set; } = null;
		public string MilestonesJson { get; set; } = null;
		public string ShowLinkLines { get; set; } = "true";

		public string BaselineStart { get; set; } = null;
		public string BaselineFinish { get; set; } = null;
		public string BaselineDuration { get; set; } = null;
		public string IsMiniMap { get; set; } = null;

		/// <summary>
		/// Picks the lowest free lane: if lane 0 holds a bar that overlaps and lane 1 has none, the
		/// bar gets Lane "1".
		/// </summary>
		public static void AddToUnusedLane(ArrayList List, GanttObject GanttObject)
		{
			const int MAX_LANES = 100;

			for (int n = 0; n < MAX_LANES; n++) 
			{
				if (!DatesInLaneIntersect(List,
										GanttObject,
										n)) 
				{
					GanttObject.Lane = n.ToString();
					List.Add(GanttObject);
					return;
				}
			}
			// All 100 lanes clash, so the bar is added with whatever Lane it already had.
			List.Add(GanttObject);
		}

		public static bool DatesIntersect(GanttObject GanttObject1, 
										GanttObject GanttObject2)
		{
			// Both bars' start and finish strings are parsed before the overlap test in
			// Globals.DatesIntersect.
			DateTime dBos1 = Globals.StringToDateTime(GanttObject1.Start);
			DateTime dBos2 = Globals.StringToDateTime(GanttObject2.Start);
			DateTime dEos1 = Globals.StringToDateTime(GanttObject1.Finish);
			DateTime dEos2 = Globals.StringToDateTime(GanttObject2.Finish);

			return (Globals.DatesIntersect(dBos1,
											dEos1, 
											dBos2, 
											dEos2));

		}

		public static bool DatesInLaneIntersect(ArrayList List,
												GanttObject GanttObject1,
												int nLane)
		{
			ArrayList laneGanttObjects = GetGanttObjectsByLane(List, nLane);
			// An empty lane cannot clash, so it counts as free.
			if (laneGanttObjects == null || laneGanttObjects.Count == 0) 
			{
				return false;
			}
			for (int n = 0; n < laneGanttObjects.Count; n++) 
			{
				GanttObject GanttObject2 = (GanttObject)laneGanttObjects[n];
				if (DatesIntersect(GanttObject1, GanttObject2)) 
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When Finish parses earlier than Start, Finish is overwritten with the Start string,
		/// leaving a zero-length bar.
		/// </summary>
		public static void NormalizeDates(GanttObject g)
		{
			DateTime dStart = Globals.StringToDateTime(g.Start);
			if (Globals.StringToDateTime(g.Finish) < dStart)
				g.Finish = g.Start;
		}

		/// <summary>
		/// The foreach casts every element to GanttObject, so the list must hold only GanttObjects
		/// or an InvalidCastException is thrown.
		/// </summary>
		public static ArrayList GetGanttObjectsByLane(ArrayList List, 
													int nLane)
		{
			ArrayList laneGanttObjects = new ArrayList();
			foreach (GanttObject go in List) 
			{
				if (Globals.StringToLong(go.Lane) == nLane) 
				{
					laneGanttObjects.Add(go);
				}
			}
			return laneGanttObjects;
		}
	}
}
