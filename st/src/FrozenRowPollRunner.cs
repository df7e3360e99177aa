using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Reentrancy-guarded background refresh shared by the frozen-row overlays: an in-flight flag and
    /// the IsHandleCreated/IsDisposed/BeginInvoke shutdown-race guard. What differs per host (the fetch
    /// and the UI-thread apply step) is passed in as delegates.
    /// </summary>
    public class FrozenRowPollRunner<T>
    {
        private bool _inFlight;

        /// <summary>
        /// Tick handler body: if a prior poll is still in flight, do nothing; otherwise run
        /// fetchOnBackgroundThread on a threadpool thread, and (if the host control is still alive) hop back
        /// to the UI thread to clear the in-flight flag and, on a successful fetch, call
        /// applyOnUiThread with the result.
        /// </summary>
        public void Tick(Control hostControl, Func<T> fetchOnBackgroundThread, Action<T> applyOnUiThread)
        {
            // Only the UI thread reads or writes this flag: Tick runs from the WinForms timer, and
            // clearing happens through BeginInvoke or on the worker path that can't marshal. So a
            // slow fetch makes later ticks skip instead of piling up requests.
            if (_inFlight) return;
            _inFlight = true;
            Task.Run(() =>
            {
                T result = default(T);
                bool bOk = true;
                try { result = fetchOnBackgroundThread(); }
                catch { bOk = false; }
                // If the control is gone or has no handle, BeginInvoke can't marshal, so the flag
                // is cleared here; otherwise no later poll would ever run.
                if (hostControl != null && hostControl.IsHandleCreated && !hostControl.IsDisposed)
                {
                    try
                    {
                        hostControl.BeginInvoke(() =>
                        {
                            _inFlight = false;
                            if (bOk) applyOnUiThread(result);
                        });
                    }
                    catch { _inFlight = false; }
                }
                else _inFlight = false;
            });
        }
    }
}
