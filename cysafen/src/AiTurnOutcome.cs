namespace cysafen
{
    public class AiTurnOutcome
    {
        public const string StateNone = "none";
        public const string StateAsk = "ask";
        public const string StateDone = "done";
        public const string StateFailed = "failed";

        /// <summary>
        /// A cancelled turn also returns StateNone, with neither Panel nor Reply set.
        /// </summary>
        public string State = StateNone;
        public AiLoopResult Panel = null;    // set when State == StateAsk
        public string Reply = "";            // set when State == StateDone or StateFailed
    }
}
