using System;
using System.IO;
using ET9300Utilities.ET9300Project;

// Opens a slave project (a folder holding cfg\SlaveConfigFile.xml, or a project file .esp), imports an
// application file when one is given, writes the source files and the ESI and saves the project file.
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 && args.Length != 3)
        {
            Console.WriteLine("usage: SlaveProject <project folder or .esp> [application file] <output folder>");
            return 1;
        }
        string output = args[args.Length - 1];
        try
        {
            var project = new SlaveProject(args[0]);
            if (args.Length == 3)
                project.Application = project.ParseApplicationFile(args[1]);

            project.CreateNewSourceFiles(output);
            string name = project.SlaveSettings[SettingNames.DeviceName].Value;
            project.CreateDeviceDescription(Path.Combine(output, name + ".xml"));
            project.Save(Path.Combine(output, name + ".esp"));
            foreach (string file in Directory.GetFiles(output))
                Console.WriteLine("written: {0}", file);
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return 2;
        }
    }
}
