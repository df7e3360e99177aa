/*
 * Three PDF page sizes, Letter, Legal and A4; Letter is 0.
 */
namespace cysafen
{
    public enum PdfPageSize
    {
        Letter,
        Legal,
        A4
    }
}
