/*
 * Describes the entities and fields the assistant may reference, and a request that pairs one
 * entity with field parameters. Both lookups, Field and Param, match names case-insensitively with
 * ordinal comparison and return the first match or null, so a later entry with a duplicate name is
 * never found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace cysafen
{
	/// <summary>A field the assistant may reference.</summary>
	public class AiProviderField
	{
		public string Name;
		public string Type = "text";
		public string Description;
		public bool Param;
		public bool Required;
		/// <summary>
		/// By default a parameter on this field may only use equality.
		/// </summary>
		public string[] ParamOps = new string[] { "=" };
		public bool Filterable = true;
		public bool Groupable = true;
		public string Aggregates = "";

		public AiProviderField() { }
		public AiProviderField(string sName, string sType, string sDescription)
		{
			Name = sName; Type = sType; Description = sDescription;
		}
	}

	/// <summary>A data class from the assistant's side: a name and its fields.</summary>
	public class AiProviderEntity
	{
		public string Name;
		public string Description;
		public List<AiProviderField> Fields = new List<AiProviderField>();

		public AiProviderField Field(string sName)
		{ return Fields.FirstOrDefault(f => string.Equals(f.Name, sName, StringComparison.OrdinalIgnoreCase)); }
	}

	public class AiProviderParam
	{
		public string Field;
		public string Op;
		public object Value;
		public AiProviderParam() { }
	}

	public class AiProviderRequest
	{
		public AiProviderEntity Entity;
		public List<AiProviderParam> Params = new List<AiProviderParam>();

		/// <summary>The parameter on a field, if any.</summary>
		public AiProviderParam Param(string sField)
		{
			// string.Equals treats two nulls as equal, so a null sField matches a parameter whose
			// Field is also null.
			return Params.FirstOrDefault(p => string.Equals(p.Field, sField, StringComparison.OrdinalIgnoreCase));
		}
	}
}
