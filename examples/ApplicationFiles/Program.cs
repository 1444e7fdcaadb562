/*
 * Exit codes: 1 when the argument count is wrong, 2 when object validation fails, and 0 after the
 * object dictionary is printed and the files are written. Per-module object dictionary headers are
 * written only when the application contains modules.
 */
using System;
using System.IO;
using ET9300Utilities.ApplicationHandler;

// Imports an application (xlsx, csv, ESI xml, eds, tmc or profile file), creates its PDO mapping and
// SM assignment objects and writes the application's source files into the output folder.
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: ApplicationFiles <application file> <output folder>");
            return 1;
        }
        var logger = new GenericApplicationLogger();
        // Messages from the object dictionary file handler go to the console with their type. The
        // handler is subscribed before the application file is loaded, so import messages are
        // shown as well.
        OdFileHandler.NewMessageEvent += (type, text) => Console.WriteLine("{0}: {1}", type, text);

        var app = new SlaveApplication(logger, new[] { args[0] });
        // Both objects are created before ValidateObjects runs, so validation checks the generated
        // PDO mapping and SM assignment entries too.
        app.AutoCreatePdoMappingObjects(logger, false);
        app.AutoCreateSmAssignObjects(logger, false);
        if (!app.ValidateObjects(true, logger))
            return 2;

        foreach (ObjectInfo oi in app.ObjectDictionary)
            Console.WriteLine(oi);
        Directory.CreateDirectory(args[1]);
        File.WriteAllLines(Path.Combine(args[1], app.ApplicationFileName + ".c"), SourceFileHandler.CreateApplication_SourceFile(app));
        File.WriteAllLines(Path.Combine(args[1], app.ApplicationFileName + ".h"), SourceFileHandler.CreateApplication_HeaderFile(app.Name));
        File.WriteAllLines(Path.Combine(args[1], app.ApplicationOdFileName + ".h"), SourceFileHandler.CreateApplication_OdHeader(app));
        if (app.ContainsModules)
            foreach (ObjectInfoCollection module in app.ModuleDictionaries)
                File.WriteAllLines(Path.Combine(args[1], module.OdFileName + ".h"), SourceFileHandler.CreateApplication_OdHeader(app.Name, module));
        // Prints the lengths returned for the two index values, labelled TxPDO and RxPDO.
        Console.WriteLine("TxPDO {0} bytes, RxPDO {1} bytes, files written to {2}", app.GetProcessDataLength(0x1C13), app.GetProcessDataLength(0x1C12), args[1]);
        return 0;
    }
}
