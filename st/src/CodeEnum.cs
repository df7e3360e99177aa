/*
 * Four codes with fixed values 0 to 3: sheet number, sheet count, date, time.
 */
using System.Reflection.Emit;
using cysafen;
namespace st {
    public enum CodeEnum {
        SheetNumber = 0,
        SheetsCount = 1,
        Date = 2,
        Time = 3,
    }
}
