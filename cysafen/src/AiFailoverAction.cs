/*
 * Five recommended failover actions, from no failover to failing over immediately.
 */
namespace cysafen
{
    /// <summary>Recommended failover actions.</summary>
    public enum AiFailoverAction
    {
        NoFailover,
        WaitAndRetry,
        RetrySameModel,
        RetryThenFailover,
        FailoverNow
    }
}
