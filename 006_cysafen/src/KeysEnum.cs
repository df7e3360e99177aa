using System;

namespace cysafen
{
    /// <summary>
    /// A menu command's accelerator key. The values are those of System.Windows.Forms.Keys, so a
    /// key from a form's ProcessCmdKey compares after a cast: (KeysEnum)keyData.
    /// </summary>
    [Flags]
    public enum KeysEnum
    {
        None = 0,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Delete = 0x2E,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000
    }
}
