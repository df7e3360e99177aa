using System;
using System.Threading.Tasks;

namespace cysafen
{
	/// <summary>
	/// Decides what to do after a streaming or non-streaming chat call fails,
	/// based on the AiFailover.Classify() verdict. Kept as a bare class, free of
	/// provider state, so the counters and the 120s wait budget can be unit
	/// tested in isolation.
	/// </summary>
	public class AiFailoverRetry
	{
		/// <summary>
		/// Counters live as long as the instance. Only nSameModel is ever reset, so the wait budget
		/// and the tool-use cap span every provider tried.
		/// </summary>
		private int nWaits, nSameModel, nToolUse;
		private double dWaited;

		/// <summary>
		/// Called before each wait on a rate limit or transient error, with a
		/// notice for the user. Null = stay silent, which is what the unit tests want.
		/// </summary>
		public Action<string> OnWait;

		/// <summary>
		/// Returns true when the caller should make the call again and false to give up.
		/// TryFailover gets the destination from Classify and reports whether a switch happened.
		/// </summary>
		public async Task<bool> ShouldRetryAsync(Func<string, bool> TryFailover, string sRawError)
		{
			string sReason, sDest;
			switch (AiFailover.Classify(sRawError, out sReason, out sDest))
			{
				case AiFailoverAction.WaitAndRetry:
					// Wait the server's hint (at least 1s) plus 1s, at most 8 times and
					// 120s in total; past that budget, fail over instead.
					double dWaitSec = Math.Max(AiFailover.ParseRetryHintSeconds(sRawError), 1d) + 1d;
					// With a 30s hint each wait is 31s. After three waits (93s), a fourth would
					// reach 124s, which is over 120, so it fails over instead.
					if (nWaits >= 8 || dWaited + dWaitSec > 120)
						goto case AiFailoverAction.FailoverNow;
					nWaits++;
					dWaited += dWaitSec;
					OnWait?.Invoke(AiFailover.WaitNotice(dWaitSec, nWaits, 8));
					await Delay(TimeSpan.FromSeconds(dWaitSec));
					return true;

				case AiFailoverAction.RetrySameModel:
					// Tool use is never safe to redo silently, so the retry cap stays tiny.
					if (nToolUse >= 2)
						return false;
					nToolUse++;
					return true;

				case AiFailoverAction.RetryThenFailover:
					// Two same-model retries 2s apart, then failover.
					if (nSameModel >= 2)
						goto case AiFailoverAction.FailoverNow;
					nSameModel++;
					await Delay(TimeSpan.FromSeconds(2));
					return true;

				case AiFailoverAction.FailoverNow:
					// The wait counters are not reset here, so a new provider does not get a fresh
					// 120s budget.
					if (!TryFailover(sDest))
						return false;
					nSameModel = 0;	// a genuine new provider/model - fresh retry budget for it
					return true;

				default:
					return false;
			}
		}

		/// <summary>Swapped for an instant no-op in the unit tests, where real sleeps are off limits.</summary>
		public Func<TimeSpan, Task> Delay = ts => Task.Delay(ts);
	}
}
