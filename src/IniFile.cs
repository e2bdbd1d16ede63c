namespace CS_ACTXNet2006
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A small INI file of "[section]" headers and "key=value" lines, read and written whole on
    /// each call. MasterIni keeps the plug-in's tab positions per view in it.
    /// </summary>
    [ComVisible(false)]
    internal class IniFile
    {
        private string sPath;

        internal IniFile(string sFileName)
        {
            sPath = sFileName;
        }

        /// <summary> The value of sKey in sSection, "" when either is absent </summary>
        internal string ReadValue(string sSection, string sKey)
        {
            string sCurSection = "";
            if (!File.Exists(sPath)) return "";
            foreach (string sLine in File.ReadAllLines(sPath))
            {
                string s = sLine.Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                    sCurSection = s.Substring(1, s.Length - 2);
                else if (sCurSection == sSection && s.StartsWith(sKey + "="))
                    return s.Substring(sKey.Length + 1);
            }
            return "";
        }

        /// <summary> Sets sKey in sSection to sValue, adding the section or the key when absent </summary>
        internal void WriteValue(string sSection, string sKey, string sValue)
        {
            List<string> lines = new List<string>();
            if (File.Exists(sPath)) lines.AddRange(File.ReadAllLines(sPath));
            string sCurSection = "";
            int iSection = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string s = lines[i].Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    sCurSection = s.Substring(1, s.Length - 2);
                    if (sCurSection == sSection) iSection = i;
                }
                else if (sCurSection == sSection && s.StartsWith(sKey + "="))
                {
                    lines[i] = sKey + "=" + sValue;
                    File.WriteAllLines(sPath, lines.ToArray());
                    return;
                }
            }
            if (iSection < 0)
            {
                lines.Add("[" + sSection + "]");
                iSection = lines.Count - 1;
            }
            lines.Insert(iSection + 1, sKey + "=" + sValue);
            File.WriteAllLines(sPath, lines.ToArray());
        }
    }
}
