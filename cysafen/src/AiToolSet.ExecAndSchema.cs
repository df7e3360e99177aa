using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace cysafen
{
 public static partial class AiToolSet
 {
  // ====================================================================
  // Execution
  // ====================================================================

  // Single point of query execution for every tool: builds the connection from
  // AiToolContext.ConnectString and fills a DataTable. The context's timeout
  // override applies when set, otherwise CommandTimeoutSeconds.
  private static DataTable Exec(AiToolContext ctx, string sSql, List<object> P)
  {
   using(var cn=new OleDbConnection(ctx.ConnectString))
   using(var cmd=new OleDbCommand(sSql,cn))
   {
    cmd.CommandTimeout=ctx.CommandTimeoutOverrideSeconds>0?ctx.CommandTimeoutOverrideSeconds:CommandTimeoutSeconds;
    // OLE DB binds parameters by position to each "?" and ignores the names, so P must be in the
    // same order as the placeholders in sSql. A null becomes DBNull.Value so it binds as SQL NULL.
    for(int i=0;i<P.Count;i++) cmd.Parameters.AddWithValue("p"+i,P[i]??DBNull.Value);
    cn.Open();
    var dt=new DataTable();
    new OleDbDataAdapter(cmd).Fill(dt);
    return dt;
   }
  }

  // Translate a data cell into the language of the result: a person's name becomes
  // the run's fixed alias (User 1, User 2) when the "do not show user names" option
  // is on.
  private static object Out(AiToolContext ctx, AiField f, object v, bool bTruncate = true)
  {
   string s;
   // This check runs before the null check, so a null or DBNull person value is also passed
   // through AliasFor. A non-string person value is not aliased.
   if(f!=null && f.Person && ctx.ExcludeUserNames && (v==null||v is DBNull||v is string))
    return ctx.AliasFor(v as string);

   if(v==null||v is DBNull) return null;
   if(v is DateTime)
   {
    var d=(DateTime)v;
    // Only "datetime" fields are shifted to the user's zone. A "date" is left unshifted so its day
    // does not move.
    if(f!=null && f.Type=="datetime") d=ctx.ToUserZone(d);
    return (f!=null && f.Type=="date") ? d.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-ddTHH:mm:ss",CultureInfo.InvariantCulture);
   }
   if(v is decimal) return Math.Round((decimal)v,4);
   if(v is double) return Math.Round((double)v,4);
   if(v is bool) return v;
   if(v is string)
   {
    s=(string)v;
    // The "..." is appended, so a truncated value is MaxText+3 characters long.
    if(bTruncate && s.Length>MaxText) s=s.Substring(0,MaxText)+"...";
    return s;
   }
   return v;
  }

  // Working days between two dates, inclusive, no calendar table needed : whole
  // weeks first, then at most six remaining days.
  public static int CountWorkingDays(DateTime From,DateTime To)
  {
   From=From.Date; To=To.Date;
   // A reversed range counts as zero days, not a negative number.
   if(To<From) return 0;
   // Example: Wednesday to the Friday of the next week gives w=10 and n=5. d then starts on the
   // second Wednesday, and Wed, Thu and Fri add 3, giving 8. Only Saturday and Sunday are
   // excluded.
   int w=(int)(To-From).TotalDays+1;  // calendar days, inclusive of both ends
   int n=(w/7)*5;                     // every whole week is exactly five working days
   var d=From.AddDays((w/7)*7);       // the trailing part is under a week long
   for(;d<=To;d=d.AddDays(1)) if(d.DayOfWeek!=DayOfWeek.Saturday && d.DayOfWeek!=DayOfWeek.Sunday) n++;
   return n;
  }

  // get_schema spends a turn the model then wastes narrating : called without
  // entity or search it answers with what a get_current_context would have, plus
  // the entity list. Everything else is unchanged.
  private static object GetSchemaOrContext(AiToolContext ctx,Dictionary<string,object> A)
  {
   string sEntity=Str(A,"entity"), sSearch=Str(A,"search"), sValuesOf=Str(A,"values_of");
   bool bPeriod=Str(A,"from").Length>0 || Str(A,"to").Length>0;
   // Only search is trimmed, so a blank search still counts as no argument.
   if(sEntity.Length==0 && sSearch.Trim().Length==0 && sValuesOf.Length==0)
   {
    var res=(Dictionary<string,object>)GetCurrentContext(ctx,A);
    // This replaces the context's plain name list with name and description pairs, which also
    // include provider entities.
    res["entities"]=((Dictionary<string,object>)GetSchema(ctx,"","",""))["entities"];
    return res;
   }
   // This is reached only when another argument is present. from and to alone are handled by the
   // context branch above.
   if(bPeriod) throw new AiToolError("from and to belong to a call with no other argument. Call get_schema twice: once with from and to, once with entity, search or values_of.");
   return GetSchema(ctx,sEntity,sSearch,sValuesOf);
  }

  // Current time, user, visible entities and working days; with from and to also
  // the working days and ready-made filters for that period.
  private static object GetCurrentContext(AiToolContext ctx,Dictionary<string,object> A)
  {
   // now carries the seconds.
   DateTime now=ctx.ToUserZone(DateTime.Now);
   var notes=new List<string>();
   if(ctx.ExcludeCosts || !ctx.HasRight(UserSet.UR_COSTS_CLIENT)) notes.Add("Client cost and rate fields are not available to this user.");
   if(ctx.ExcludeCosts || !ctx.HasRight(UserSet.UR_COSTS_SALARY)) notes.Add("Salary cost and rate fields are not available to this user.");
   string sName=ctx.ExcludeUserNames ? "You" : ctx.SelfName;
   var res=new Dictionary<string,object>{
    {"now",now.ToString("yyyy-MM-ddTHH:mm:ss",CultureInfo.InvariantCulture)},
    {"day_of_week",now.DayOfWeek.ToString()},
    {"time_zone",(ctx.UserZone ?? TimeZoneInfo.Local).Id},
    {"user",new Dictionary<string,object>{{"id",ctx.gv.UserLogin.sUserId},{"name",sName}}},
    {"entities",AiToolRegistry.VisibleTo(ctx).Select(e=>e.Name).ToList()},
    {"notes",notes}
   };
   var first=new DateTime(now.Year,now.Month,1);
   // this_month_so_far counts up to and including today. last_month runs from the first to the
   // last day of the previous month.
   var wd=new Dictionary<string,object>{
    {"this_month_so_far",CountWorkingDays(first,now)},
    {"last_month",CountWorkingDays(first.AddMonths(-1),first.AddDays(-1))}
   };
   string sFrom=Str(A,"from"), sTo=Str(A,"to");
   if(sFrom.Length>0 || sTo.Length>0)
   {
    if(sFrom.Length==0 || sTo.Length==0) throw new AiToolError("Give both from and to (dates such as 2026-01-31).");
    DateTime dtFrom, dtTo;
    // The parsed value may carry a time, but only .Date is used below.
    if(!DateTime.TryParse(sFrom,CultureInfo.InvariantCulture,DateTimeStyles.None,out dtFrom) ||
       !DateTime.TryParse(sTo,CultureInfo.InvariantCulture,DateTimeStyles.None,out dtTo))
     throw new AiToolError("from and to must be ISO dates such as 2026-01-31.");
    if(dtTo.Date<dtFrom.Date) throw new AiToolError("to must not be before from.");
    // The limit applies to the difference, so a span of up to 3661 inclusive days is allowed.
    if((dtTo.Date-dtFrom.Date).TotalDays>3660) throw new AiToolError("The period is limited to 10 years.");
    wd["period"]=new Dictionary<string,object>{
     {"from",dtFrom.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)},
     {"to",dtTo.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)},
     {"days",CountWorkingDays(dtFrom,dtTo)}
    };
    ctx.PeriodFrom=dtFrom.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture);
    ctx.PeriodTo=dtTo.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture);
    wd["period_filters"]=new List<object>{
     new Dictionary<string,object>{{"field","StartTime"},{"op",">="},{"value",dtFrom.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)}},
     new Dictionary<string,object>{{"field","StartTime"},{"op","<"},{"value",dtTo.AddDays(1).ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)}}
    };
    wd["weekday_filter"]=new Dictionary<string,object>{{"field","OnWeekday"},{"op","="},{"value",true}};
   }
   res["working_days"]=wd;
   // The records currently selected, so the model knows what "this project" is.
   if(ctx.SelectedRecords.Count>0) res["selected"]=SelectedForSchema(ctx);
   return res;
  }

  // Looks one project up by id and, if there is a row for it, adds it to the
  // context's selected records. The id is the whole input: no name, no label, no guess.
  public static bool TryAddSelectedProject(AiToolContext ctx,string sProjectId)
  {
   // Anything that is not a GUID, null included, is rejected before any query runs.
   if(!GuidRx.IsMatch(sProjectId ?? "")) return false;
   var e=AiToolRegistry.VisibleTo(ctx).FirstOrDefault(x=>x.Name=="Projects");
   if(e==null) return false;
   var P=new List<object>{sProjectId};
   // RowScope may append its own parameters to P. The id is added first because its "?" comes
   // before the scope's in the SQL.
   string sRowScope=e.RowScope!=null ? e.RowScope(ctx.gv,ctx,P) : "";
   string sId=e.Field("Id").Expression, sName=e.Field("Name").Expression;
   var dt=Exec(ctx,"SELECT "+sId+", "+sName+" FROM "+e.From+" WHERE "+sId+" = ?"+(sRowScope.Length>0?" AND "+sRowScope:""),P);
   if(dt.Rows.Count==0) return false;
   ctx.SelectedRecords.Add(new AiToolSelectedRecord{Type="Projects",Id=Convert.ToString(dt.Rows[0][0]),Name=Clip(Convert.ToString(dt.Rows[0][1]))});
   return true;
  }

  // ====================================================================
  // Schema
  // ====================================================================
  private static object GetSchema(AiToolContext ctx,string sEntity,string sSearch,string sValuesOf)
  {
   // search takes precedence: entity only narrows it, and values_of is ignored.
   if(!string.IsNullOrWhiteSpace(sSearch)) return SearchSchema(ctx,sEntity,sSearch);
   if(string.IsNullOrEmpty(sEntity))
   {
    if(!string.IsNullOrEmpty(sValuesOf)) throw new AiToolError("values_of needs an entity.");
    return new Dictionary<string,object>{{"entities",AiToolRegistry.VisibleTo(ctx).Select(e=>new Dictionary<string,object>{{"name",e.Name},{"description",e.Description}}).Concat(ProviderEntities(ctx).Select(h=>new Dictionary<string,object>{{"name",h.Entity.Name},{"description",h.Entity.Description}})).ToList()}};
   }
   // Provider entity: described by its own schema, with no list of values.
   var hit=FindProviderEntity(ctx,sEntity);
   // Provider entities are checked before registry entities, so a provider name takes the provider
   // path.
   if(hit!=null)
   {
    if(!string.IsNullOrEmpty(sValuesOf)) throw new AiToolError("Field "+Clip(sValuesOf)+" has no list of values. Use query.");
    return ProviderSchema(hit);
   }
   AiEntity E=GetEntity(ctx,sEntity);
   if(!string.IsNullOrEmpty(sValuesOf)) return ValuesOf(ctx,E,sValuesOf);
   var res=new Dictionary<string,object>{
    {"entity",E.Name},{"description",E.Description},
    {"fields",AiToolRegistry.VisibleFields(ctx,E).Select(f=>
    {
     var flags=new List<string>();
     if(f.Filterable) flags.Add("filter");
     if(f.Groupable) flags.Add("group");
     flags.AddRange(f.Aggregates.Split(new[]{','},StringSplitOptions.RemoveEmptyEntries));
     return f.Name+": "+f.Type+(flags.Count>0?" ["+string.Join(",",flags)+"]":"")+" "+f.Description;
    }).ToList()}
   };
   if(E.Views.Count>0) res["views"]=E.Views.Select(v=>v.Name+" (query with fields \""+v.Name+"\"): "+v.Description).ToList();
   AddWritableToSchema(ctx,E,res);
   return res;
  }

  private static object SearchSchema(AiToolContext ctx,string sEntity,string sSearch)
  {
   var Es=string.IsNullOrEmpty(sEntity) ? AiToolRegistry.VisibleTo(ctx) : new List<AiEntity>{GetEntity(ctx,sEntity)};
   // Search terms are lowercased, split on anything but a-z and 0-9, and only terms of three or
   // more characters that are not stop words are kept. Each term is cut to five characters as a
   // rough stem, so "projects" and "project" both become "proje".
   var Tokens=Regex.Split(sSearch.ToLowerInvariant(),@"[^a-z0-9]+").Where(t=>t.Length>=3 && !SearchStopWords.Contains(t)).Select(t=>t.Length>5?t.Substring(0,5):t).Distinct().ToList();
   var hits=new List<Tuple<int,Dictionary<string,object>>>();
   string sNorm=Regex.Replace(sSearch.ToLowerInvariant(),@"[^a-z0-9]+","");
   var entities=new List<Dictionary<string,object>>();
   foreach(var E in AiToolRegistry.VisibleTo(ctx))
   {
    string sName=E.Name.ToLowerInvariant();
    // The trailing "s" is dropped only from names longer than four characters, so short names stay
    // whole.
    string sSing=sName.EndsWith("s")&&sName.Length>4 ? sName.Substring(0,sName.Length-1) : sName;
    // A term counts only if it is a prefix of the name and at most three characters shorter than
    // it.
    bool dictHit=sNorm.Contains(sSing) || Tokens.Any(t=>t.Length>=4 && sName.StartsWith(t) && sName.Length-t.Length<=3);
    // Tokens.Count>0 is needed because All over an empty list is true and would match every
    // entity.
    bool descHit=Tokens.Count>0 && Tokens.All(t=>(E.Description??"").ToLowerInvariant().Contains(t));
    if(dictHit || descHit) entities.Add(new Dictionary<string,object>{{"entity",E.Name},{"description",E.Description}});
   }
   // Fields come from Es, but the entity matches above scan every visible entity.
   foreach(var E in Es) foreach(var F in AiToolRegistry.VisibleFields(ctx,E))
   {
    string sHay=(E.Name+" "+F.Name+" "+F.Description+" "+F.Aliases).ToLowerInvariant();
    int n=Tokens.Count(t=>sHay.Contains(t));
    if(n>0) hits.Add(Tuple.Create(n,new Dictionary<string,object>{{"entity",E.Name},{"field",F.Name},{"type",F.Type},{"description",F.Description}}));
   }
   // Fields ranked by the number of matching terms; entities whose name or
   // description matches are listed alongside.
   var matchesField=hits.OrderByDescending(h=>h.Item1).Take(15).Select(h2=>h2.Item2).ToList();
   var result=new Dictionary<string,object>{{"matches",matchesField}};
   if(entities.Count>0) result["entities"]=entities.Take(5).ToList();
   // Views whose name starts with one of the search terms.
   var compact=AiToolRegistry.VisibleTo(ctx).SelectMany(E=>E.Views.Where(v=>Tokens.Any(t=>t.Length>=4 && v.Name.StartsWith(t)))
    .Select(v=>new Dictionary<string,object>{{"entity",E.Name},{"view",v.Name},{"how","query "+E.Name+" with fields \""+v.Name+"\"; get_schema with entity "+E.Name+" describes it"}})).ToList();
   if(compact.Count>0) result["views"]=compact;
   // Nothing matched: offer bool and status-like fields as candidates.
   if(matchesField.Count==0 && entities.Count==0 && compact.Count==0)
   {
    var candidates=new List<Dictionary<string,object>>();
    foreach(var E in Es) foreach(var F in AiToolRegistry.VisibleFields(ctx,E))
     if((F.Type=="bool" || F.Name=="Status" || F.Name=="Priority" || F.Name=="Approved") && candidates.Count<12)
      candidates.Add(new Dictionary<string,object>{{"entity",E.Name},{"field",F.Name},{"description",F.Description}});
    result["note"]="No field matches that word. If a candidate below is exactly what the user's own words name, use it; otherwise do not guess what it means and do not search again: call the ask_user tool now (do not reply in plain text that the data is missing), offering the closest candidates as options.";
    result["candidates"]=candidates;
   }
   return result;
  }

  // ====================================================================
  // get_schema supporting logic
  // ====================================================================

  // The distinct values a field actually holds, most common first.
  private static object ValuesOf(AiToolContext ctx,AiEntity E,string sField)
  {
   var F=GetField(ctx,E,sField,null);
   if(!F.Groupable || (F.Type!="text" && F.Type!="bool" && F.Type!="number")) throw new AiToolError("Field "+F.Name+" has no list of values. Use query.");
   var P=new List<object>();
   string sWhere=BuildWhere(ctx,E,new List<object>(),P);
   // One row beyond the limit is fetched only to set "more". Ties in count are ordered by value so
   // the list is repeatable.
   var dt=Exec(ctx,"SELECT TOP "+(MaxProposalWarnings+1)+" "+F.Expression+" AS v, COUNT(*) AS n FROM "+E.From+" "+sWhere+" GROUP BY "+F.Expression+" ORDER BY COUNT(*) DESC, "+F.Expression,P);
   var values=new List<Dictionary<string,object>>();
   // Each value is the filter string a query takes, so the model copies it instead
   // of spelling it differently and finding nothing.
   foreach(DataRow r in dt.Rows.Cast<DataRow>().Take(MaxProposalWarnings))
   {
    var raw=r["v"]; string s=(raw is DBNull)?null:Convert.ToString(raw,CultureInfo.InvariantCulture);
    if(s!=null && s.Length>MaxExportTitleChars) s=s.Substring(0,MaxExportTitleChars)+"...";
    // The alias is built from the raw value, not the shortened one.
    if(F.Person && ctx.ExcludeUserNames) s=ctx.AliasFor((raw is DBNull)?null:Convert.ToString(raw,CultureInfo.InvariantCulture));
    values.Add(new Dictionary<string,object>{{"value",s},{"count",Convert.ToInt32(r["n"])}});
   }
   return new Dictionary<string,object>{{"entity",E.Name},{"field",F.Name},{"values",values},{"more",dt.Rows.Count>MaxProposalWarnings}};
  }
 }
}
