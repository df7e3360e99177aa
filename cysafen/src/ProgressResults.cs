namespace cysafen
{
    /// <summary>
    /// Shared between a progress loop and the code it calls. The b-flags are inputs to each call,
    /// and sProgress and nPercentage are read back afterwards.
    /// </summary>
    public class ProgressResults
    {
        public GlobalVars GlobalVars;           // your global variables

        public string sProgress;                // on exit, progress description at the time of termination
        public int nPercentage;                 // on exit, the percentage of completion at time of termination

        public bool bStarted;                   // on enter, you'll want to know if this is the first iteration you've been called
        public bool bComplete;                  // on enter, you'll be told if this is the last iteration
        public bool bCancelPending;             // on enter, you'll be told if user has requested that you bail out & stop generating reports
        public bool bRestartPending;            // on enter, you'll be told if user has requested that you start over
        
        /// <summary>
        /// Only GlobalVars is set here; every flag starts false and nPercentage starts at 0.
        /// </summary>
        public ProgressResults(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }

    }
}
