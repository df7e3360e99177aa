/*
 * Builds the prompt menu for an assistant connection and the single user message that each chosen
 * prompt expands to. A fixed table of prompt definitions drives both sides. List turns each
 * definition the connection may use into name, title, description and argument dictionaries. Get
 * looks up the same definition, checks and trims the caller's arguments, and splices them into an
 * instruction wrapped in shared opening and closing sentences. Both methods filter through Offered
 * with the same create and write permissions, so a prompt hidden from the menu also cannot be
 * fetched by name.
 */
using System;
using System.Collections.Generic;

namespace cysafen
{
    // The starters offered in an assistant's prompt menu (prompts/list).
    //
    // A starter runs nothing by itself: it fills a message the user reads and
    // sends, and the agent carries on from there with its tools.
    public static class McpPrompts
    {
        /// <summary>
        /// One menu entry. ArgNames, ArgDescriptions and ArgRequired are parallel arrays read by
        /// the same index, so they must have equal lengths. NeedsCreate and NeedsWrite name the
        /// connection rights the prompt's instruction relies on.
        /// </summary>
        class PromptDef
        {
            public string Name;
            public string Title;
            public string Description;
            public string[] ArgNames;
            public string[] ArgDescriptions;
            public bool[] ArgRequired;
            public bool NeedsCreate;
            public bool NeedsWrite;
        }

        /// <summary>
        /// Opening and Closing wrap every instruction Get produces, and the closing sentence steers
        /// the agent to the query tool for any total.
        /// </summary>
        private const string Opening = "Use the FenmeNex tools. ";
        private const string Closing = " Never calculate totals yourself: ask query for them.";
        /// <summary>
        /// Each argument value goes through McpServer.Clip with this limit before it is trimmed and
        /// spliced into the instruction text.
        /// </summary>
        private const int MaxArgumentChars = 200;

        /// <summary>
        /// Table order is menu order. Each Name must match a case in Get's switch, because a name
        /// with no case falls through to the build_schedule text.
        /// </summary>
        private static readonly PromptDef[] Defs = new PromptDef[]
        {
            new PromptDef
            {
                Name = "project_status",
                Title = "Project status",
                Description = "Report schedule status, late and upcoming tasks and hours against estimate for a project.",
                ArgNames = new string[] { "project" },
                ArgDescriptions = new string[] { "Project name" },
                ArgRequired = new bool[] { true }
            },
            new PromptDef
            {
                Name = "time_summary",
                Title = "Time summary",
                Description = "Total logged hours by project for a period, optionally for one person.",
                ArgNames = new string[] { "period", "person" },
                ArgDescriptions = new string[] { "Period, for example last week", "Person name (optional)" },
                ArgRequired = new bool[] { true, false }
            },
            new PromptDef
            {
                Name = "resource_workload",
                Title = "Resource workload",
                Description = "List people whose assigned hours exceed their capacity in a period, and the tasks driving it.",
                ArgNames = new string[] { "period" },
                ArgDescriptions = new string[] { "Period, for example next month" },
                ArgRequired = new bool[] { true }
            },
            new PromptDef
            {
                Name = "project_ideas",
                Title = "Ideas for a project",
                Description = "Find what holds a project back and what could be done about it: where the time is going, who is overloaded and who has room.",
                ArgNames = new string[] { "project", "aim" },
                ArgDescriptions = new string[] { "Project name", "What the user wants, for example finish sooner or use fewer people (optional)" },
                ArgRequired = new bool[] { true, false }
            },
            new PromptDef
            {
                Name = "what_if",
                Title = "What if",
                Description = "Show what a change would do to the project's critical path, without applying it.",
                ArgNames = new string[] { "change" },
                ArgDescriptions = new string[] { "The change to try, for example: the electrical task takes 16 hours longer" },
                ArgRequired = new bool[] { true },
                NeedsWrite = true
            },
            new PromptDef
            {
                Name = "build_schedule",
                Title = "Build a schedule",
                Description = "Turn an outline into a project with a preview, applied only after you agree.",
                ArgNames = new string[] { "outline" },
                ArgDescriptions = new string[] { "Outline of the project: phases, tasks, durations" },
                ArgRequired = new bool[] { true },
                NeedsCreate = true
            }
        };

        // Offered when the connection may do what the prompt asks of it
        private static bool Offered(PromptDef D, bool bMayCreate, bool bMayWrite)
        {
            // A prompt with neither flag is always offered. For example, what_if (NeedsWrite) is
            // dropped when bMayWrite is false, whatever bMayCreate is.
            return (!D.NeedsCreate || bMayCreate) && (!D.NeedsWrite || bMayWrite);
        }

        public static System.Collections.Generic.List<object> List(bool bMayCreate, bool bMayWrite)
        {
            System.Collections.Generic.List<object> lst = new System.Collections.Generic.List<object>();
            foreach (PromptDef d in Defs)
            {
                if (!Offered(d, bMayCreate, bMayWrite)) continue;
                System.Collections.Generic.List<object> args = new System.Collections.Generic.List<object>();
                for (int i = 0; i < d.ArgNames.Length; i++)
                {
                    // Argument entries keep the table's order, so a client sees them in the order
                    // the definition lists them.
                    args.Add(new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "name", d.ArgNames[i] },
                        { "description", d.ArgDescriptions[i] },
                        { "required", d.ArgRequired[i] }
                    });
                }
                // A definition with no arguments would still get an empty arguments list here
                // rather than no key.
                lst.Add(new System.Collections.Generic.Dictionary<string, object>
                {
                    { "name", d.Name },
                    { "title", d.Title },
                    { "description", d.Description },
                    { "arguments", args }
                });
            }
            return lst;
        }

        // Null when the name is not one offered here or a required argument is missing;
        // sError then names the cause
        public static System.Collections.Generic.Dictionary<string, object> Get(string sName, System.Collections.Generic.Dictionary<string, object> Args, bool bMayCreate, bool bMayWrite, out string sError)
        {
            sError = null;
            PromptDef def = null;
            foreach (PromptDef d in Defs)
            {
                // The match is exact and case-sensitive and also applies Offered, so a known
                // prompt this connection may not use gets the same "unknown prompt." error as a
                // misspelt name.
                if (d.Name == sName && Offered(d, bMayCreate, bMayWrite)) def = d;
            }
            if (def == null)
            {
                sError = "unknown prompt.";
                return null;
            }
            // values gets an entry for every declared argument, empty for optional ones not given,
            // so the switch below can read values["person"] or values["aim"] without a missing-key
            // error.
            System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>();
            for (int i = 0; i < def.ArgNames.Length; i++)
            {
                // With Args null every value is empty, so any prompt with a required argument
                // fails. Because the trim comes after the clip, a value made only of spaces counts
                // as missing.
                string sValue = Args == null ? "" : McpServer.Clip(McpServer.Str(Args, def.ArgNames[i]), MaxArgumentChars).Trim();
                // The first missing required argument, in table order, stops the call and is the
                // one named in sError.
                if (def.ArgRequired[i] && sValue.Length == 0)
                {
                    sError = "the prompt " + sName + " needs the argument " + def.ArgNames[i] + ".";
                    return null;
                }
                values[def.ArgNames[i]] = sValue;
            }
            string sInstruction;
            switch (sName)
            {
                case "project_status":
                    sInstruction = "Find the project \"" + values["project"] + "\" with find_entities, then report its schedule status, its late and upcoming tasks, and its hours against estimate, using query.";
                    break;
                case "time_summary":
                    // With period "last week" and no person this reads "Total the logged hours by
                    // project for last week, using query." A non-empty person adds " for " plus
                    // the name and asks the agent to find the person with find_entities first.
                    sInstruction = "Total the logged hours by project for " + values["period"] + (values["person"].Length > 0 ? " for " + values["person"] : "") + ", using query" + (values["person"].Length > 0 ? " (find the person with find_entities first)." : ".");
                    break;
                case "resource_workload":
                    sInstruction = "List the people whose assigned hours exceed their capacity in " + values["period"] + ", and the tasks driving it, using query.";
                    break;
                case "project_ideas":
                    // The aim clause is added only when aim is non-empty. The text keeps the agent
                    // to reading the diagnosis and routes any trial change through propose_changes
                    // as a what-if.
                    sInstruction = "Find the project \"" + values["project"] + "\" with find_entities. Read its diagnosis with query on ProjectTasks (fields \"diagnosis\", filter ProjectId = the project's id): it names the critical path, the near-critical tasks, links that carry waiting time, tasks held up by an overloaded person, who has free capacity and who holds the open tasks. Tell the user what holds the project back" + (values["aim"].Length > 0 ? ", with their aim in mind: " + values["aim"] : "") + ". Report only what the diagnosis returns and say what each figure measures. Change nothing: to test one change, build it as a what-if with propose_changes and report its impact.";
                    break;
                case "what_if":
                    // The instruction forbids apply_proposal, and the user's change text follows
                    // it as given.
                    sInstruction = "Build this change with propose_changes so its schedule impact is calculated, then tell the user in one sentence what it does to the project's critical path. Do not call apply_proposal: this is a question, and nothing is changed unless the user then asks for it. To see first what holds the project back, read the diagnosis view of ProjectTasks (query with fields \"diagnosis\"). The change: " + values["change"];
                    break;
                case "build_schedule":
                // Only build_schedule reaches this branch, because def was found in the table and
                // every other table name has its own case.
                default:
                    // The outline is appended last, and the agent is asked to send tasks to
                    // propose_changes 25 at a time and to apply only after the user agrees.
                    sInstruction = "Turn this outline into a project with propose_changes, in groups of 25 tasks, show me the preview, and call apply_proposal only after I agree: " + values["outline"];
                    break;
            }
            // Every text reads Opening + instruction + Closing, for example "Use the FenmeNex
            // tools. List the people ... using query. Never calculate totals yourself: ask query
            // for them."
            string sText = Opening + sInstruction + Closing;
            // This sentence comes after Closing, so for build_schedule it is the last thing in the
            // message.
            if (sName == "build_schedule") sText += " If propose_changes is not available, tell the user that this connection cannot change data.";
            // The result holds the definition's description and exactly one message, with role
            // user and a single text content part, for the user to read and send.
            return new System.Collections.Generic.Dictionary<string, object>
            {
                { "description", def.Description },
                { "messages", new System.Collections.Generic.List<object> {
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "role", "user" },
                        { "content", new System.Collections.Generic.Dictionary<string, object> { { "type", "text" }, { "text", sText } } }
                    }
                } }
            };
        }
    }
}
