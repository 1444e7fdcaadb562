using System;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ET9300Project
{
  internal static class ValueExpression
  {
    /// <summary>
    /// Greedy ".*" captures up to the last closing bracket, so text with several placeholders
    /// yields one name spanning them.
    /// </summary>
    private static Regex Key_Ex = new Regex(@"\[Key:(?<setting>.*)\]");
    private static Regex GetStrLen_Ex = new Regex(@"\[GetStrLen:(?<string>.*)\]");
    
    /// <summary>
    /// Get string expression from value 
    /// </summary>
    /// <param name="inputvalue">Key of the ValueExpression</param>
    /// <param name="settings">Project settings</param>
    /// <returns>
    /// value
    /// </returns>
    /// <remarks>
    /// Value expression
    /// Key/Name : [Key:SettingName]
    ///            [GetStrLen:STRING_ID]
    /// </remarks>
    internal static string GetValue(string inputvalue, SlaveSettingCollection settings, bool esivalue)
    {
      // Rebuilds the define snapshot from the settings on every call.
      return GetValue(inputvalue, settings.DefineCollection, esivalue);
    }

    internal static string GetValue(string inputvalue, DefineCollection defines, bool esivalue)
    {
      
      string value = inputvalue;
      if (!string.IsNullOrEmpty(inputvalue))
      {
        Match m; 
        if (Key_Ex.IsMatch(inputvalue))
        {
          m = Key_Ex.Match(inputvalue);
          // An unknown setting name makes the whole result null, not the original text.
          if (defines.Contains(m.Groups["setting"].Value))
          {
            string replacedString = defines[m.Groups["setting"].Value].Value;
            // Replaces every [Key:...] occurrence with the one looked-up value; text around the
            // placeholder is kept.
            value = Key_Ex.Replace(value, replacedString);
          }
          else
          {
            value = null;
          }
        }
        else if (GetStrLen_Ex.IsMatch(inputvalue))
        {
          // Key placeholders take precedence; a length is computed only when no [Key:...] is
          // present.
          m = GetStrLen_Ex.Match(inputvalue);
          // No Contains check here, so the outcome for an unknown id depends on the
          // DefineCollection indexer; a null value counts as length zero.
          string str = defines[m.Groups["string"].Value].Value;
          if (str == null)
            str = string.Empty;
          // Length in upper-case hex without padding, e.g. a 26-character string gives "1A", then
          // "#x1A" for ESI output or "0x1A" otherwise. Text around the placeholder is dropped.
          value = str.Length.ToString("X");
          if (esivalue)
          {
            value = "#x" + value;
          }
          else
          {
            value = "0x" + value;
          }
        }
      }



      return value;
    }
  }
}
