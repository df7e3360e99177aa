// Stand-in for the QuickBooks Online query language as FenmeNex_Web writes it:
// SELECT * | COUNT(*) FROM Entity [WHERE cond AND cond ...] [STARTPOSITION n] [MAXRESULTS m],
// where cond is "active = true|false" or "MetaData.CreateTime|MetaData.LastUpdatedTime > 'yyyy-MM-dd'".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Intuit.Ipp.Data;

namespace Intuit.Ipp.QueryFilter
{
	static class QuerySql
	{
		public static List<T> Run<T>(List<T> all, string query) where T : IntuitEntity
		{
			IEnumerable<T> rows = all;
			var m = Regex.Match(query, @"\bWHERE\b(.*?)(\bSTARTPOSITION\b|\bMAXRESULTS\b|$)", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				foreach (string cond in Regex.Split(m.Groups[1].Value, @"\bAND\b", RegexOptions.IgnoreCase))
				{
					var c = Regex.Match(cond.Trim(), @"^([\w.]+)\s*(=|>|<)\s*'?([^']*)'?$");
					if (!c.Success) throw new FormatException("QueryParserError: " + cond.Trim());
					string field = c.Groups[1].Value.ToLowerInvariant(), op = c.Groups[2].Value, val = c.Groups[3].Value;
					// Only active and the two MetaData times are understood, and any other
					// property throws, though QuickBooks Online queries accept many more.
					if (field == "active")
					{
						bool b = bool.Parse(val);
						rows = rows.Where(r => r.Active == b);
					}
					else if (field == "metadata.createtime" || field == "metadata.lastupdatedtime")
					{
						DateTime d = DateTime.ParseExact(val, "yyyy-MM-dd", CultureInfo.InvariantCulture);
						Func<T, DateTime> get = r => field == "metadata.createtime" ? r.MetaData.CreateTime : r.MetaData.LastUpdatedTime;
						rows = rows.Where(r => op == ">" ? get(r) > d : op == "<" ? get(r) < d : get(r).Date == d);
					}
					else throw new FormatException("QueryParserError: unknown property " + field);
				}
			}
			var s = Regex.Match(query, @"\bSTARTPOSITION\s+(\d+)", RegexOptions.IgnoreCase);
			if (s.Success) rows = rows.Skip(Math.Max(0, int.Parse(s.Groups[1].Value) - 1));
			// Without MAXRESULTS every match comes back, whereas QuickBooks Online returns at most
			// 100.
			var x = Regex.Match(query, @"\bMAXRESULTS\s+(\d+)", RegexOptions.IgnoreCase);
			if (x.Success) rows = rows.Take(int.Parse(x.Groups[1].Value));
			return rows.ToList();
		}
	}
}
