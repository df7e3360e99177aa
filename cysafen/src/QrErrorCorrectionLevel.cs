/*
 * QR code error-correction levels L, M, Q and H, from lowest to highest recovery.
 */
namespace cysafen
{
    public enum QrErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }
}
