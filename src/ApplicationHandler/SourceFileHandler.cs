using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ET9300Utilities.ApplicationHandler.Properties;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Creates the source files of an application: the .c/.h files from the templates
    /// CustomApplication_c/_h and one object dictionary header per dictionary.
    /// Template placeholders: [APPL_NAME] (upper case name, as in the object code), [APPL_TITLE] (name),
    /// [APPL_FILE] (file name), [OD_FILE] (object dictionary header name), [OD_INCLUDES] (module headers).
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

        /// <summary>
        /// Lines of the application source file
        /// </summary>
        public static string[] CreateApplication_SourceFile(SlaveApplication application)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            IEnumerable<string> includes = application.ContainsModules
                ? application.ModuleDictionaries.Select(x => string.Format("#include \"{0}.h\"", x.OdFileName))
                : new string[0];
            return FillTemplate(Resource.CustomApplication_c, application.Name, application.NameUpperCase).Replace("[OD_INCLUDES]", string.Join(Environment.NewLine, includes)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Lines of the application header file
        /// </summary>
        public static string[] CreateApplication_HeaderFile(string appName)
        {
            return FillTemplate(Resource.CustomApplication_h, appName, UpperCaseName(appName)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Lines of the device's object dictionary header
        /// </summary>
        public static string[] CreateApplication_OdHeader(SlaveApplication application)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            return CreateApplication_OdHeader(application.Name, application.ObjectDictionary);
        }

        /// <summary>
        /// Lines of an object dictionary header: the object definitions and the dictionary table
        /// (ApplicationObjDic for the device, [prefix]ObjDic for a module)
        /// </summary>
        public static string[] CreateApplication_OdHeader(string appName, ObjectInfoCollection od)
        {
            if (od == null)
                throw new ArgumentNullException("od");
            List<string> lines = new List<string>();
            lines.Add("/**");
            lines.Add(string.Format("\\file {0}.h", od.OdFileName));
            lines.Add(string.Format("\\brief Object dictionary '{0}' of the application {1}", od.Name, appName));
            lines.Add("*/");
            lines.Add(string.Empty);
            var objects = od.OrderBy(x => x.Index).ToList();
            foreach (ObjectInfo oi in objects)
                lines.AddRange(oi.CreateObjectDefCode(od));
            lines.Add("#ifdef _OBJD_");
            lines.Add(string.Format("TOBJECT    OBJMEM {0}ObjDic[] = {{", od.ModuleIdent.HasValue ? od.SourceCodePrefix : "Application"));
            foreach (ObjectInfo oi in objects)
                lines.AddRange(oi.CreateObjectDictionaryEntry());
            lines.Add("{NULL,NULL, 0xFFFF, {0, 0}, NULL, NULL, NULL, NULL, 0x0000}};");
            lines.Add("#endif //#ifdef _OBJD_");
            lines.Add(string.Empty);
            // a module's header has its own guard, so that its types are declared beside the device's
            string guard = od.ModuleIdent.HasValue ? "_[APPL_NAME]_" + od.SourceCodePrefix + "_OBJECTS_H_" : "_[APPL_NAME]_OBJECTS_H_";
            lines.Add("#define " + guard);
            string upperName = UpperCaseName(appName);
            return lines.SelectMany(x => x.Replace("_[APPL_NAME]_OBJECTS_H_", guard).Replace("[APPL_NAME]", upperName).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)).ToArray();
        }

        private static string FillTemplate(string template, string appName, string upperName)
        {
            return template.Replace("[APPL_NAME]", upperName)
                .Replace("[APPL_TITLE]", appName)
                .Replace("[APPL_FILE]", GetValidFileName(appName))
                .Replace("[OD_FILE]", new ObjectInfoCollection() { Name = appName }.OdFileName);
        }

        /// <summary>
        /// The application's upper case name where only its name is at hand
        /// </summary>
        private static string UpperCaseName(string appName)
        {
            return new SlaveApplication(new ObjectInfoCollection() { Name = appName }).NameUpperCase;
        }
    }
}
