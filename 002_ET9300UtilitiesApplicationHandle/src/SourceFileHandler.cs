using System.Text.RegularExpressions;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Creates the source files of an application.
    /// </summary>
    public static class SourceFileHandler
    {
        /// <summary>
        /// File name (without extension) for the given name: only letters, digits and '_' are kept,
        /// "My Device 1" gives "MyDevice1".
        /// </summary>
        public static string GetValidFileName(string name)
        {
            return Regex.Replace(name, "[^A-Za-z0-9_]", string.Empty);
        }
    }
}
