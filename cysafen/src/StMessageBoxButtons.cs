/*
 * Six button sets for a message box, from OK alone up to RetryCancel.
 */
namespace cysafen
{
    public enum StMessageBoxButtons
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel
    }
}
