using System;
using System.Collections.Generic;

namespace st
{
    /// <summary>
    /// A skin's parsed CSS (CssParser.Parse): its rules in order and the custom properties
    /// (--name) of all of them.
    /// </summary>
    public class CssStyleSheet
    {
        public List<CssRule> Rules = new List<CssRule>();
        public Dictionary<string, string> CustomProperties = new Dictionary<string, string>();

        // As in CSS, a later rule for the same selector wins.
        public CssRule FindRule(string sSelector)
        {
            for (int i = Rules.Count - 1; i >= 0; i--)
                if (Rules[i].Selectors.Exists(s => string.Equals(s, sSelector, StringComparison.OrdinalIgnoreCase)))
                    return Rules[i];
            return null;
        }

        public string GetCustomProperty(string sName)
        {
            string sValue;
            return CustomProperties.TryGetValue(sName, out sValue) ? sValue : null;
        }
    }

    public class CssRule
    {
        public List<string> Selectors = new List<string>();
        public List<CssDeclaration> Declarations = new List<CssDeclaration>();

        // The last declaration of a property wins; null when the rule has none.
        public string GetValue(string sName)
        {
            for (int i = Declarations.Count - 1; i >= 0; i--)
                if (string.Equals(Declarations[i].Name, sName, StringComparison.OrdinalIgnoreCase))
                    return Declarations[i].Value;
            return null;
        }
    }

    public class CssDeclaration
    {
        public string Name;
        public string Value;

        public CssDeclaration(string sName, string sValue)
        {
            Name = sName;
            Value = sValue;
        }
    }
}
