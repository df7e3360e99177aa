using cysafen;

namespace st
{
    /// <summary>
    /// The database dialog as the side programs (wip, ra) name it: st's FormDatabase, built once here.
    /// It works on st's Program.GlobalVars, which a side program points at its own with UseGlobalVars.
    /// </summary>
    public class DatabaseForm : FormDatabase
    {
        public static void UseGlobalVars(GlobalVars GlobalVars)
        {
            Program.GlobalVars = GlobalVars;
        }
    }
}
