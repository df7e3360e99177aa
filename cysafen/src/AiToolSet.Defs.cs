using System;
using System.Collections.Generic;
using System.Linq;
using OpenAI.Chat;

namespace cysafen
{
    // The tool definitions offered to the model: only the tools this user may use, with the
    // entities this user may read as the allowed values of entity. The compact form has the
    // same tools and arguments with shorter descriptions, for a small context window.
    public static partial class AiToolSet
    {
        const string FilterItemSchema = "{\"type\":\"object\",\"properties\":{\"field\":{\"type\":\"string\"},\"op\":{\"type\":\"string\",\"enum\":[\"=\",\"!=\",\"<\",\"<=\",\">\",\">=\",\"in\",\"contains\",\"is_null\"]},\"value\":{}},\"required\":[\"field\",\"op\"]}";

        public static List<ChatTool> ToolDefs(AiToolContext ctx, bool bCompact)
        {
            List<string> Entities = AiToolRegistry.VisibleTo(ctx).Select(e => e.Name).ToList();
            foreach (string s in ProviderEntityNames(ctx))
                if (!Entities.Contains(s, StringComparer.OrdinalIgnoreCase)) Entities.Add(s);
            string sEntityEnum = "{\"type\":\"string\",\"enum\":[" + string.Join(",", Entities.Select(s => AiJson.Serialize(s))) + "]}";
            string sFilters = "{\"type\":\"array\",\"items\":" + FilterItemSchema + "}";
            var Tools = new List<ChatTool>();

            Tools.Add(ChatTool.CreateFunctionTool("get_schema",
                bCompact ? "No arguments: now, the user, the selected record and the entities. entity: its fields, views and relations. search: fields matching words. values_of: the values a text field holds. from+to: working days and filters for a period."
                         : "Call it first. With no arguments it gives the current date and time, the user, the record selected on screen and the list of entities. With entity it describes that entity's fields (type, filter and aggregate support), its views and its related entities. With search it finds the fields whose names, descriptions or alias words match the user's words. With entity and values_of it lists the distinct values of a text field. With from and to only (yyyy-MM-dd) it gives the working days of that period and ready-made filters for it.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"entity\":" + sEntityEnum + ",\"search\":{\"type\":\"string\"},\"values_of\":{\"type\":\"string\"},\"from\":{\"type\":\"string\"},\"to\":{\"type\":\"string\"}}}")));

            Tools.Add(ChatTool.CreateFunctionTool("find_entities",
                bCompact ? "Find records by name: text (+ types) gives matches with ids. type + id reads one record."
                         : "Find records by name to get their ids: text is the name or part of it, types narrows the entities searched (records sharing a name come back as one match with all ids). To read one record whose id you have, give type and id instead. Never ask the user for an id: find it here.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"text\":{\"type\":\"string\"},\"types\":{\"type\":\"array\",\"items\":{\"type\":\"string\"}},\"type\":{\"type\":\"string\"},\"id\":{\"type\":\"string\"}}}")));

            Tools.Add(ChatTool.CreateFunctionTool("query",
                bCompact ? "Read data of one entity. Rows: fields (names; a view name such as \"plan\" as text for its view), filters, order_by (\"Field desc\"), limit, offset. Measures: metric or metrics (count, sum:F, avg:F, min:F, max:F, count_distinct:F, ratio:...), group_by (fields or Month(F), Week(F), Year(F)), having, trend:true, numerator_filters. compare:true with date_field, period_a, period_b compares two periods. in_scope:true keeps to the selected tasks."
                         : "Read the data of one entity (names from get_schema); the app builds and runs the query with this user's visibility. Rows: fields lists field names (\"*\" for the common ones; a view name alone, such as \"plan\", \"diagnosis\" or \"ideas\", runs that view), filters are ANDed ({\"field\",\"op\",\"value\"}; in takes a list, contains searches text, is_null takes true or false), order_by is a field with optional asc or desc, limit (at most 200) and offset page through long lists. Measures: metric or metrics (count, sum:Field, avg:Field, min:Field, max:Field, count_distinct:Field, ratio:...), group_by with fields or date parts such as Month(StartTime), having filters on measures ({\"metric\",\"op\",\"value\"}), trend:true with one date part gives the direction, numerator_filters narrow the top of a ratio. compare:true with date_field and period_a/period_b ({from,to}) compares two periods. in_scope:true limits ProjectTasks to the tasks selected on screen. Use a measure for totals and counts; never add rows up yourself.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"entity\":" + sEntityEnum +
                    ",\"fields\":{\"type\":[\"array\",\"string\"],\"items\":{\"type\":\"string\"}},\"filters\":" + sFilters +
                    ",\"order_by\":{\"type\":\"string\"},\"limit\":{\"type\":\"integer\"},\"offset\":{\"type\":\"integer\"}" +
                    ",\"metric\":{\"type\":\"string\"},\"metrics\":{\"type\":\"array\",\"items\":{\"type\":\"string\"}}" +
                    ",\"group_by\":{\"type\":\"array\",\"items\":{\"type\":\"string\"}}" +
                    ",\"having\":{\"type\":\"array\",\"items\":{\"type\":\"object\",\"properties\":{\"metric\":{\"type\":\"string\"},\"op\":{\"type\":\"string\"},\"value\":{}}}}" +
                    ",\"trend\":{\"type\":\"boolean\"},\"numerator_filters\":" + sFilters +
                    ",\"compare\":{\"type\":\"boolean\"},\"date_field\":{\"type\":\"string\"}" +
                    ",\"period_a\":{\"type\":\"object\",\"properties\":{\"from\":{\"type\":\"string\"},\"to\":{\"type\":\"string\"}}}" +
                    ",\"period_b\":{\"type\":\"object\",\"properties\":{\"from\":{\"type\":\"string\"},\"to\":{\"type\":\"string\"}}}" +
                    ",\"in_scope\":{\"type\":\"boolean\"}},\"required\":[\"entity\"]}")));

            Tools.Add(ChatTool.CreateFunctionTool("remember_definition",
                bCompact ? "Save what a word the user used means in this chat (term, meaning)."
                         : "Save what a word the user used means, once the user has told you (for example term \"late\", meaning \"FinishDate after DueDate\"), so it need not be asked again in this chat. term must be a word from the user's messages.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"term\":{\"type\":\"string\"},\"meaning\":{\"type\":\"string\"}},\"required\":[\"term\",\"meaning\"]}")));

            if (ctx.HasRight(UserSet.UR_IMPORTEXPORT))
                Tools.Add(ChatTool.CreateFunctionTool("export_file",
                    bCompact ? "Only when the user asks for a file: query (the arguments of query), format xlsx, csv or md, title. The reply has a link."
                             : "Only when the user asks for a file or a download: writes the result of a query to a file and gives a link; the rows do not come back to you. query holds the arguments you would give the query tool (rows or measures, not compare), format is xlsx (default), csv or md, title names the file. A very large export asks for confirmed:true.",
                    BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"query\":{\"type\":\"object\"},\"format\":{\"type\":\"string\",\"enum\":[\"xlsx\",\"csv\",\"md\"]},\"title\":{\"type\":\"string\"},\"confirmed\":{\"type\":\"boolean\"}},\"required\":[\"query\"]}")));

            if (ctx.CanPropose())
                Tools.Add(ProposeChangesTool(ctx, bCompact));

            if (ctx.Scope != null && ctx.Scope.Kind == AiToolScope.KindTasks)
                Tools.Add(GetSelectionTool(bCompact));

            Tools.Add(ChatTool.CreateFunctionTool("ask_user",
                bCompact ? "Ask the user up to 3 questions, each with up to 6 short options, when the words are unclear."
                         : "Ask the user when the question is unclear (which measure, which records, what a word means): up to 3 questions at once, each with up to 6 short options and an optional default. The user answers in a panel; wait for the answer.",
                BinaryData.FromString("{\"type\":\"object\",\"properties\":{\"questions\":{\"type\":\"array\",\"maxItems\":3,\"items\":{\"type\":\"object\",\"properties\":{\"question\":{\"type\":\"string\"},\"options\":{\"type\":\"array\",\"maxItems\":6,\"items\":{\"type\":\"string\"}},\"default\":{\"type\":\"string\"}},\"required\":[\"question\"]}}},\"required\":[\"questions\"]}")));
            return Tools;
        }
    }
}
