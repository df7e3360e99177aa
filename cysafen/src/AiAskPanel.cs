/*
 * Reads a free-text reply to a panel of up to nine questions and builds the JSON tool result.
 * Other answers are taken and cut out first, then numbered letters are read from what remains. A
 * one-question panel may instead get a bare letter, digit or option text. Short blanket replies
 * then fill the remaining defaults. The answers and any notes are serialized last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace cysafen
{
    // Turns the user's reply to a panel of questions into the ask_user tool result.
    // Each question is answered by its number and a letter, by its number and Other
    // with their own words, by a bare pick on a one question panel, or by its default.
    public static class AiAskPanel
    {
        /// <summary>
        /// These are lowercase substrings looked for anywhere in the lowered reply, not whole
        /// words.
        /// </summary>
        static readonly string[] SkipWords = new[] { "default", "skip", "whatever", "you choose", "you decide", "up to you", "any of", "don't care", "dont care", "no preference", "you pick", "doesn't matter", "doesnt matter" };
        /// <summary>
        /// A digit from 1 to 9 not glued to a letter or digit before it, an optional separator,
        /// then one letter not followed by another. So "2b", "2: b" and "2) B" all mean question 2,
        /// option B, but "2 blue" does not match.
        /// </summary>
        static readonly Regex LetterRx = new Regex(@"(?<![A-Za-z0-9])([1-9])\s*[:.)\-]?\s*([A-Za-z])(?![A-Za-z])");
        /// <summary>
        /// The text is taken lazily up to the next numbered letter or Other answer, or the end,
        /// across lines. For "1 a 2 other: weekly totals 3c", question 2 gets "weekly totals".
        /// </summary>
        static readonly Regex OtherRx = new Regex(@"(?<![A-Za-z0-9])([1-9])\s*[:.)\-]?\s*other\b[:,\s\-]*(.*?)(?=(?<![A-Za-z0-9])[1-9]\s*[:.)\-]?\s*(?:[A-Za-z](?![A-Za-z])|other\b)|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Maps a zero-based index to a letter from 'A' (code 65), so index 2 becomes "C".
        /// </summary>
        static Dictionary<string, object> Option(int nQuestion, AiAskItem Q, int nIndex, string sSource)
        {
            return new Dictionary<string, object> { { "question", nQuestion }, { "choice", ((char)(65 + nIndex)).ToString() }, { "text", Q.Options[nIndex] }, { "source", sSource } };
        }

        public static string ToToolResult(AiLoopResult Panel, string sReply)
        {
            string sText = (sReply ?? "").Trim();
            string sLow  = sText.ToLowerInvariant();
            int nN       = Panel.Items.Count;
            var picks    = new Dictionary<int, Dictionary<string, object>>();
            var notes    = new List<string>();

            // An Other answer runs up to the next numbered answer, so it is read first and
            // cut out before the letters are looked for.
            foreach (Match m in OtherRx.Matches(sText))
            {
                // A later Other answer for the same question overwrites an earlier one. Numbers
                // beyond the panel are dropped without a note.
                int n = int.Parse(m.Groups[1].Value);
                if (n >= 1 && n <= nN) {
                    picks[n] = new Dictionary<string, object> { { "question", n }, { "choice", "Other" }, { "text", m.Groups[2].Value.Trim().TrimEnd(',', ';') }, { "source", "other" } };
                }
            }
            string sBase = OtherRx.Replace(sText, " ");

            foreach (Match m in LetterRx.Matches(sBase))
            {
                int n = int.Parse(m.Groups[1].Value);
                // The first letter given for a question wins, and an Other answer already taken
                // beats any letter.
                if (n >= 1 && n <= nN && !picks.ContainsKey(n)) {
                    // The letter becomes a zero-based index, so "c" gives 2. An index beyond this
                    // question's options adds a note instead of a pick.
                    int i = char.ToUpperInvariant(m.Groups[2].Value[0]) - 65;
                    if (i >= 0 && i < Panel.Items[n - 1].Options.Count) {
                        picks[n] = Option(n, Panel.Items[n - 1], i, "option");
                    }
                    else {
                        notes.Add("Question " + n + ": '" + m.Groups[2].Value + "' is not one of its options.");
                    }
                }
            }

            // a bare letter, number or option text for a one question panel
            if (nN == 1 && picks.Count == 0)
            {
                var Q = Panel.Items[0];
                // Trailing punctuation is trimmed so that "b." or "2)" still counts as a pick.
                string sT = sText.Trim().TrimEnd('.', ')', '!');
                int i = -1;
                if (sT.Length == 1 && char.IsLetter(sT[0])) {
                    i = char.ToUpperInvariant(sT[0]) - 65;
                }
                else if (sT.Length == 1 && char.IsDigit(sT[0])) {
                    // Digits count from 1, so "2" is the second option. "0" gives -1 and falls
                    // through to the text match below.
                    i = sT[0] - '1';
                }
                else {
                    i = Q.Options.FindIndex(o => string.Equals(o, sT, StringComparison.OrdinalIgnoreCase));
                }
                if (i < 0 || i >= Q.Options.Count) {
                    // A lone letter out of range can still be an option's full text, such as an
                    // option that is just "X".
                    i = Q.Options.FindIndex(o => string.Equals(o, sT, StringComparison.OrdinalIgnoreCase));
                }
                if (i >= 0 && i < Q.Options.Count) {
                    picks[1] = Option(1, Q, i, "option");
                }
                else if (sT.Length == 1) {
                    notes.Add("'" + sT + "' is not one of the options.");
                }
            }

            // blanket words take the defaults
            if (sText.Length <= 80 && SkipWords.Any(w => sLow.Contains(w)))
            {
                for (int n = 1; n <= nN; n++)
                    if (!picks.ContainsKey(n) && Panel.Items[n - 1].Default >= 0 && Panel.Items[n - 1].Default < Panel.Items[n - 1].Options.Count) {
                        picks[n] = Option(n, Panel.Items[n - 1], Panel.Items[n - 1].Default, "default");
                    }
            }

            var answers = new List<Dictionary<string, object>>();
            for (int n = 1; n <= nN; n++) {
                // Unanswered questions keep their place, so there is one entry per question in
                // order.
                answers.Add(picks.ContainsKey(n) ? picks[n] : new Dictionary<string, object> { { "question", n }, { "choice", null }, { "text", null }, { "source", "unanswered" } });
            }
            var result = new Dictionary<string, object>
            {
                { "answers", answers },
                { "reply", sText }
            };
            // Picks only ever hold keys from 1 to nN, so comparing the count with nN shows exactly
            // whether some questions are still open.
            if (picks.Count == 0) {
                notes.Add("The user did not pick an option; they answered in their own words, quoted in \"reply\". That reply is the answer to every open question: use it and carry on with the request. Do not ask these questions again.");
            }
            else if (picks.Count < nN) {
                notes.Add("Some questions are unanswered: ask only those again, or proceed and say which assumption you made.");
            }
            if (notes.Count > 0) {
                result["note"] = string.Join(" ", notes);
            }
            return AiJson.Serialize(result);
        }
    }
}
