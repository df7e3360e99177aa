using System;
using System.Collections.Generic;
using System.IO;

namespace cysafen
{
    /// <summary>
    /// An INI file such as a File DSN ("[ODBC]" section, KEY=value lines). Section and key names
    /// match without regard to case. Write keeps every other line of the file and creates the
    /// file (and the section) when missing. A missing key reads as "".
    /// </summary>
    public class IniFile
    {
        public string Path;

        public IniFile(string sIniPath)
        {
            Path = sIniPath;
        }

        public string Read(string sKey, string sSection)
        {
            if (!File.Exists(Path)) return "";
            bool bInSection = false;
            foreach (string sRaw in File.ReadAllLines(Path))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    bInSection = string.Equals(sLine.Substring(1, sLine.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int nEq = sLine.IndexOf('=');
                if (bInSection && nEq > 0 && string.Equals(sLine.Substring(0, nEq).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    return sLine.Substring(nEq + 1).Trim();
            }
            return "";
        }

        public void Write(string sKey, string sValue, string sSection)
        {
            List<string> Lines = File.Exists(Path) ? new List<string>(File.ReadAllLines(Path)) : new List<string>();
            string sNewLine = sKey + "=" + (sValue ?? "");
            int nSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < Lines.Count; i++)
            {
                string sLine = Lines[i].Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    if (bInSection) break;
                    bInSection = string.Equals(sLine.Substring(1, sLine.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection) nSectionEnd = i + 1;
                    continue;
                }
                if (!bInSection) continue;
                if (sLine.Length > 0) nSectionEnd = i + 1;
                int nEq = sLine.IndexOf('=');
                if (nEq > 0 && string.Equals(sLine.Substring(0, nEq).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                {
                    Lines[i] = sNewLine;
                    File.WriteAllLines(Path, Lines);
                    return;
                }
            }
            if (nSectionEnd < 0)
            {
                Lines.Add("[" + sSection + "]");
                nSectionEnd = Lines.Count;
            }
            Lines.Insert(nSectionEnd, sNewLine);
            File.WriteAllLines(Path, Lines);
        }
    }
}
