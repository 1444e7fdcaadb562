using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ET9300Project
{
  internal static class ValueExpression
  {
    /// <summary>
    /// Lazy ".*?" captures up to the next closing bracket, so each placeholder yields its own name.
    /// </summary>
    private static Regex Key_Ex = new Regex(@"\[Key:(?<setting>.*?)\]");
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
          // An unknown setting name makes the whole result null, not the original text.
          if (Key_Ex.Matches(inputvalue).Cast<Match>().All(x => defines.Contains(x.Groups["setting"].Value)))
          {
            // Replaces every [Key:...] occurrence with its own setting's value; text around the
            // placeholder is kept.
            value = Key_Ex.Replace(value, x => defines[x.Groups["setting"].Value].Value);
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
