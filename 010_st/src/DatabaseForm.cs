namespace st
{
    /// <summary>
    /// The database dialog as the side programs (wip, ra) name it: st's FormDatabase, built once here.
    /// It works on st.Program.GlobalVars, which a side program's Main points at its own GlobalVars.
    /// </summary>
    public class DatabaseForm : FormDatabase
    {
    }
}
