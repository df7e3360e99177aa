using System.Collections.Generic;

namespace cysafen
{
    // One question the model asks the user, with its options.
    public class AiAskItem
    {
        public string Question = "";
        public List<string> Options = new List<string>();
        public int Default = -1;
    }

    // What one run of the chat loop produced: an answer, a question, or a failure.
    public class AiLoopResult
    {
        public string AskId;
        public bool PanelTruncated;
        public bool Failed;
        public string Text = "";
        public List<AiAskItem> Items = new List<AiAskItem>();

        /// <summary>
        /// Only AskId decides; a non-null AskId with no items is still a question.
        /// </summary>
        public bool IsQuestion { get { return AskId != null; } }

        /// <summary>
        /// Reads the first item only. With no items it gives an empty string, and AskOptions gives
        /// a new empty list that is not stored in Items.
        /// </summary>
        public string AskQuestion
        {
            get
            {
                if (Items.Count <= 0) return "";
                return Items[0].Question;
            }
        }

        public List<string> AskOptions
        {
            get
            {
                if (Items.Count <= 0) return new List<string>();
                return Items[0].Options;
            }
        }
    }
}
