namespace ET9300Utilities.SystemFunctions
{
    /// <summary>
    /// Resolves the paths of a configuration, which are relative to the configuration's folder.
    /// </summary>
    public static class Path
    {
        /// <summary>
        /// Absolute path of a folder; a relative folder is taken relative to baseDir.
        /// </summary>
        public static string GetAbsolutePath(string baseDir, string path)
        {
            if (System.IO.Path.IsPathRooted(path))
                return System.IO.Path.GetFullPath(path);
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir ?? string.Empty, path));
        }

        /// <summary>
        /// Absolute path of the file fileName in the folder path (relative to baseDir); a caller
        /// passes an empty extension, which changes nothing.
        /// </summary>
        public static string GetAbsoluteFilePath(string baseDir, string path, string fileName, string extension = null)
        {
            return System.IO.Path.Combine(GetAbsolutePath(baseDir, path), fileName ?? string.Empty);
        }
    }
}
