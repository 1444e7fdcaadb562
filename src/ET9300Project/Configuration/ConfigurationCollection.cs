/*
 * Holds SSC tool configurations keyed by their Identifier, so key lookups and duplicate checks use
 * that value while GetByName scans by Name instead. GetConfigurations builds a collection from one
 * XML file, or from every XML file at the top level of a directory, loading each through
 * SscToolConfiguration.Load. It keeps the first configuration seen for each identifier. AddRange
 * merges another collection, either keeping or replacing entries whose identifier already exists.
 */
using ET9300Utilities.SystemFunctions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ET9300Utilities.ET9300Project.Configuration
{
    public class ConfigurationCollection : KeyedCollection<string, ConfigurationType>
    {
        static Logger logger { get { return Logger.Instance; } }

        #region KeyedCollection override methods

        /// <summary>
        /// Because the key is Identifier, adding a second item with an existing Identifier makes
        /// KeyedCollection throw, which is why callers check Contains first.
        /// </summary>
        protected override string GetKeyForItem(ConfigurationType item)
        {
            return item.Identifier;
        }

        #endregion KeyedCollection override methods

        #region Methods

        public ConfigurationType GetByName(string configname)
        {
            // Name is not the key, so this scans every item and names may repeat; no match returns
            // null, one match returns it, and several throw.
            var itm = this.Where(x => x.Name == configname);
            if (itm.Count() == 1)
            {
                return itm.First();
            }
            else if (itm.Count() == 0)
            {
                return null;
            }
            else
            {
                throw new Exception(string.Format("Multiple configurations with the name '{0}' found", configname));
            }
        }

        /// <summary>
        /// Gets the configurations.
        /// </summary>
        /// <param name="source">A directory or filename</param>
        /// <returns>return a configuration collection</returns>
        public static ConfigurationCollection GetConfigurations(string source)
        {
            ConfigurationCollection ret = new ConfigurationCollection();

            string[] configfiles = null;

            if (Directory.Exists(source))
            {
                configfiles = Directory.GetFiles(source, "*.xml", SearchOption.TopDirectoryOnly);
            }
            else if (File.Exists(source))
            {
                configfiles = new[] { source };
            }

            // Only a path that is neither an existing directory nor an existing file reaches here;
            // a directory with no XML files yields an empty array and returns an empty collection
            // without this log entry.
            if (configfiles == null)
            {
                logger.AppendToLogger(SscModule.ConfigGen, "Failed to get SSC Tool configurations from '{0}'", source);
                return ret;
            }

            foreach (var file in configfiles)
            {
                // A file that fails to load is logged and skipped, so the remaining files still
                // load.
                try
                {
                    var sscconfig = SscToolConfiguration.Load(file);
                    if (sscconfig != null)
                    {
                        foreach (var config in sscconfig.Configurations)
                        {
                            // The first configuration encountered for an identifier wins, and
                            // later ones, from the same or other files, are only logged.
                            if (!ret.Contains(config.Identifier))
                            {
                                ret.Add(config);
                            }
                            else
                            {
                                logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "The configuration '{1}' is defined multiple times in '{0}'", file, config);
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to load configuration file '{0}', {1}", file, err.Message);
                }
            }

            return ret;
        }

        public void AddRange(ConfigurationCollection newitems, bool replaceexisting)
        {
            if (newitems == null) { return; }

            foreach (var item in newitems)
            {
                // With replaceexisting the old entry is removed first, so the check below then
                // adds the incoming item; otherwise the existing entry stays and the incoming one
                // is dropped.
                if (replaceexisting && this.Contains(item.Identifier))
                {
                    this.Remove(item.Identifier);
                }
                if (!this.Contains(item.Identifier))
                {
                    this.Add(item);
                }
            }
        }

        static bool TryGetUint32(string str, out uint val)
        {
            if (String.IsNullOrEmpty(str))
            {
                val = 0;
                return false;
            }

            str = str.Trim();
            // After trimming, a "0x" or "#x" prefix means hex, so "0x1F" parses as 31; the prefix
            // match is case sensitive, so "0X1F" goes to the decimal parse and fails.
            if (str.StartsWith("0x"))
            {
                return UInt32.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            else if (str.StartsWith("#x"))
            {
                return UInt32.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            else
            {
                return UInt32.TryParse(str, out val);
            }
        }

        #endregion Methods
    }
}
