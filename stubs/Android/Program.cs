// The phone's stand-in, as a console program: starts the app and reads commands from standard input, one a line.
using System;
using System.IO;
using System.Reflection;

namespace NorveNex.Phone
{
    static class Program
    {
        /// <summary>
        /// The app is the Android head (NorveNex.Droid), or the assembly named by the first argument or by
        /// NORVENEX_APP_ASSEMBLY. `--link URL` starts it with that link. Lines starting with # are skipped.
        /// </summary>
        static int Main(string[] args)
        {
            string path = Environment.GetEnvironmentVariable("NORVENEX_APP_ASSEMBLY"), link = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--link" && i + 1 < args.Length)
                    link = args[++i];
                else
                    path = args[i];
            }
            Assembly app;
            try
            {
                app = string.IsNullOrEmpty(path) ? Assembly.Load("NorveNex.Droid") : Assembly.LoadFrom(Path.GetFullPath(path));
            }
            catch (Exception e) when (e is FileNotFoundException || e is BadImageFormatException)
            {
                Console.Error.WriteLine($"No app to start ({e.Message}): build NorveNex.Droid, or name an assembly with a launcher activity.");
                return 2;
            }
            // The app's files are its own, as on a phone: all under its data folder, not shared with other phones. Its temporary
            // folder, local data folder (the database), home and working folder are there; with no Documents folder in that home,
            // what the app keeps in "documents" (its log, the pharmacies' images) goes to the working folder.
            if (Environment.GetEnvironmentVariable("NORVENEX_DATA_DIR") is string data && data.Length > 0)
            {
                data = Path.GetFullPath(data);
                Environment.SetEnvironmentVariable("NORVENEX_DATA_DIR", data);
                Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(data, "tmp")).FullName);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                Environment.SetEnvironmentVariable("HOME", data);
                Directory.SetCurrentDirectory(data);
            }
            var phone = new PhoneDevice(app) { Echo = Console.WriteLine };
            phone.Start(link);
            Console.WriteLine();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                phone.Run(line);
                Console.WriteLine(); // a blank line ends each command's output
            }
            return 0;
        }
    }
}
