/*
 * A three-way verdict with explicit values: Go 0, NoGo 1, Unknown 2.
 */
namespace cysafen
{
    public enum ApiVerdict { Go = 0, NoGo = 1, Unknown = 2 }
}
