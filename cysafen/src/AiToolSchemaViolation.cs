using System;
using System.Text.RegularExpressions;

namespace cysafen
{
    // A tool call whose arguments break the schema the model was shown, so two kinds of
    // repair: an enumerated value to pick again from, or malformed arguments to send
    // again in the shape they describe. The API rejects these before our code runs and
    // nothing in the request itself can stop it, so the loop has to deal with the
    // exception.
    public class AiToolSchemaViolation : Exception
    {
        private readonly string sBody;

        // The 400 carries no tool name or schema, only the failed rule, which is where the
        // two kinds separate: an enumeration is a value not on offer, otherwise the
        // arguments broke the shape, type or required names the tool defines. The API
        // words these differently depending on which endpoint caught it, hence both.
        static readonly Regex EnumRx = new Regex(@"must be one of|\benum\b", RegexOptions.IgnoreCase);
        static readonly Regex MalformedRx = new Regex(@"expected \w+, but got|missing propert|additional ?propert|is a required propert", RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes up to 300 characters between "errors: [" and the first closing bracket.
        /// </summary>
        static readonly Regex ErrorsRx = new Regex(@"errors:\s*\[([^\]]{1,300})\]");
        public AiToolSchemaViolation(string sMessage, string sResponseBody = "")
            : base(sMessage)
        {
            // A null body is stored as empty, so the matches below never see null.
            this.sBody = sResponseBody ?? "";
        }

        public bool IsMalformedArguments
        {
            get
            {
                string sAll = Message + " " + sBody;
                // Enumeration wording wins even when shape wording also appears. If neither is
                // found, the violation is treated as an enumeration.
                return !EnumRx.IsMatch(sAll) && MalformedRx.IsMatch(sAll);
            }
        }

        // The rule that failed, named rather than shaped: a minimum, a maximum, an item
        // type and so on. That is what makes a count expressible, which a shape is not.
        public string Detail
        {
            get
            {
                var m = ErrorsRx.Match(Message);
                if (!m.Success) {
                    m = ErrorsRx.Match(sBody);
                }
                // The message is searched before the body. Backticks are removed so the detail
                // reads as plain text.
                return m.Success ? m.Groups[1].Value.Replace("`", "").Trim() : "";
            }
        }
    }
}
