/*
 * Checks that the path is non-empty, names an existing file and has the exact extension ".tmc",
 * and throws a matching exception otherwise. It then loads the file as XML and builds an
 * ObjectInfoCollection from the root element when that root is a TcModuleClass with a DataTypes
 * child. Any other content throws NotSupportedException.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// specifies the TmcFileHandler class
    /// </summary>
    public class TmcFileHandler : OdFileHandler
    {
        /// <summary>
        /// Method parses a given file.
        /// </summary>
        /// <param name="file">path to the file</param>
        public override ObjectInfoCollection ParseFile(string file)
        {

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("\"file\" shall not be null.");
            }

            if (!File.Exists(file))
            {
                throw new FileNotFoundException("\"file\" doesn't exists.");
            }

            var ext = Path.GetExtension(file);
            // The comparison is case-sensitive, so ".TMC" is rejected.
            if (ext != ".tmc")
            {
                throw new NotSupportedException(string.Format("The filetype '{0}' not supported", Path.GetExtension(file)));
            }

            new ObjectDictionaries();

            var doc = new XmlDocument();
            doc.Load(file);

            if (doc.DocumentElement.Name == "TcModuleClass" && doc.SelectSingleNode("TcModuleClass/DataTypes") != null)
            {
                return new ObjectInfoCollection(doc.DocumentElement);
            }

            throw new NotSupportedException(string.Format("The content of '{0}' not supported", file));
        }
    }
}
