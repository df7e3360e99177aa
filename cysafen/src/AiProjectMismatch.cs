using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace cysafen
{
    // Detects one thing only, deterministically: a question that names a project other than
    // the one selected.
    public static class AiProjectMismatch
    {
        // Shorter names occur inside longer words too often to trust.
        public const int MinNameLength = 4;

        // Also given to the model, so that another project's figures are not guessed at.
        public const string GuardrailLine =
            "This conversation is about the project in the data provided. "
            + "If the user asks about another project, say that this chat covers only the current project "
            + "and do not guess about others.";

        /// <summary>
        /// Static, so one value applies to every chat in the process.
        /// </summary>
        public static bool GuardrailEnabled = true;

        // True when the prompt names exactly one readable project other than the selected one,
        // and does not name the selected project itself.
        public static bool FindRetired(GlobalVars gv, string sSelectedProjectId, string sPrompt,
                                         out string sOtherId, out string sOtherName)
        {
            sOtherId = "";
            sOtherName = "";

            // Every early exit returns false with both outs left empty.
            if (gv == null || gv.bMsAccess || string.IsNullOrWhiteSpace(sPrompt)) return false;

            // Without a selected project there is nothing to refuse.
            if (string.IsNullOrEmpty(sSelectedProjectId)) return false;

            if (gv.UserLogin == null || string.IsNullOrEmpty(gv.UserLogin.sUserId)) return false;

            // The selected project plus every project the user may read.
            List<object> lParameters = new List<object>();
            // The selected id is bound to the first ?, and MechanismA appends its own parameters
            // after it. The order must match, because OleDb binds ? placeholders by position.
            lParameters.Add(sSelectedProjectId);

            // Superusers skip the row-scope clause, so "OR 1 = 1" lets every named project
            // through.
            string sOtherProject = gv.UserLogin.bSuperuser
                ? ""
                : " OR " + AiToolRowScope.MechanismA("Projects.GUID", AiToolRowScope.AncestorSet(gv), lParameters);

            string sSql =
                "SELECT Projects.GUID, Projects.Name FROM Projects "
                + "WHERE Projects.Name IS NOT NULL AND LEN(Projects.Name) >= " + MinNameLength
                + " AND (Projects.GUID = ?" + (gv.UserLogin.bSuperuser ? " OR 1 = 1" : sOtherProject) + ")";

            List<KeyValuePair<string, string>> lOthers = new List<KeyValuePair<string, string>>();

            using (OleDbConnection con = new OleDbConnection(gv.sSQLConnect))
            using (OleDbCommand cmd = new OleDbCommand(sSql, con))
            {
                cmd.CommandTimeout = 30;

                for (int i = 0; i < lParameters.Count; i++)
                {
                    // OleDb ignores the names; only the order counts.
                    cmd.Parameters.AddWithValue("p" + i, lParameters[i]);
                }

                con.Open();
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        lOthers.Add(new KeyValuePair<string, string>(Convert.ToString(r[0]), Convert.ToString(r[1]).Trim()));
                    }
                }
            }

            List<KeyValuePair<string, string>> lFound = new List<KeyValuePair<string, string>>();

            foreach (KeyValuePair<string, string> kv in lOthers)
            {
                // Names are trimmed after reading, so a name can fall below the minimum here even
                // though the query checked its length.
                if (kv.Value.Length < MinNameLength) continue;
                if (!NamedInRetired(sPrompt, kv.Value)) continue;

                // Naming the selected project at all means no refusal, even if other projects are
                // named too.
                if (string.Equals(kv.Key, sSelectedProjectId, StringComparison.OrdinalIgnoreCase)) return false;

                lFound.Add(kv);
            }

            // Two or more other projects named at once cannot be attributed to one of them.
            if (lFound.Count != 1) return false;

            sOtherId = lFound[0].Key;
            sOtherName = lFound[0].Value;
            return true;
        }

        // Whole-word, case-insensitive match of a name in the text.
        public static bool NamedInRetired(string sText, string sName)
        {
            // The characters on either side must not be letters, digits or underscore. The name is
            // escaped so its characters match literally. For example, "Bridge" matches "Bridge
            // hours" but not "Bridges".
            return Regex.IsMatch(sText ?? "",
                @"(?<![\p{L}\p{N}_])" + Regex.Escape(sName) + @"(?![\p{L}\p{N}_])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
