/*
 * Toast severity, from None (0) through Info, Success and Warning to Error (4).
 */
namespace cysafen
{
    public enum ToastLevel
    {
        None,
        Info,
        Success,
        Warning,
        Error
    }
}
