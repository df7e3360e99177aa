using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
	// One column of an entity, described for the model.
	public class AiField
	{
		public string Name;
		public string Description;
		public string Type;
		public string Expression;

		/// <summary>
		/// A value of zero is the only one that lets a field through without a right; any other
		/// value is a right the user must hold.
		/// </summary>
		public int RequiresRight;
		public bool Filterable = true;
		public bool Groupable = true;
		public bool Selectable = true;
		public bool Sensitive;
		public string Aggregates = "";
		public bool Person;
		public string Column;
		/// <summary>
		/// Starts empty rather than null, so callers can loop over it without a null check.
		/// </summary>
		public int[] AlsoRequires = new int[0];
		public bool ResourceField;
		public bool Computed;
		public string Aliases = "";
	}

	// A record a row of this entity points to, and the measures on the link.
	public class AiRelated
	{
		/// <summary>
		/// With no metrics passed, Metrics is an empty array, not null.
		/// </summary>
		public AiRelated( string sEntity, string sByField, params string[] Metrics ) { Entity = sEntity; ByField = sByField; this.Metrics = Metrics; }
		public string Entity;
		public string ByField;
		public string[] Metrics;
	}

	// A named projection of an entity's rows.
	public class AiView
	{
		public AiView( string sName, string sDescription, Func<AiToolContext, Dictionary<string, object>, object> Run )
		{ Name = sName; Description = sDescription; this.Run = Run; }
		public string Name;
		public string Description;
		public Func<AiToolContext, Dictionary<string, object>, object> Run;
	}

	// One entity the model can ask questions about.
	public class AiEntity
	{
		public string Name;
		public string Description;
		public string From;
		/// <summary>
		/// The key defaults to Id unless an entity sets another.
		/// </summary>
		public string KeyField = "Id";
		public string[] NameFields = new string[0];
		public string ContextField;
		public int RequiresRight;
		public List<AiField> Fields = new List<AiField>();
		public List<AiRelated> Related = new List<AiRelated>();
		public List<AiView> Views = new List<AiView>();
		/// <summary>
		/// RowScope may be left null.
		/// </summary>
		public Func<GlobalVars, AiToolContext, List<object>, string> RowScope;

		public AiField Field( string sName )
		{
			// The lookup ignores case and returns null when nothing matches. If two fields share a
			// name, the first one listed wins.
			return Fields.FirstOrDefault( f => string.Equals( f.Name, sName, StringComparison.OrdinalIgnoreCase ) );
		}
	}
}
