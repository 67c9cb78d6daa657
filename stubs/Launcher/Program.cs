// Stands in for Android starting the app: sets up the device folder and the main thread, starts
// the launcher activity, then hands standard input to a Session.
using System;
using System.IO;
using System.Text;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The device's Personal folder: on Linux .NET reads it from XDG_DOCUMENTS_DIR (else
            // HOME/Documents), so both are set before anything reads them.
            string device = Path.GetFullPath(args.Length > 0 ? args[0] : "device");
            Directory.CreateDirectory(device);
            Environment.SetEnvironmentVariable("HOME", device);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", device);

            var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            Headless.Phone.Output = stdout;
            Console.SetOut(new LogWriter());   // the app's own Console lines

            var session = new Session();
            session.Start();
            session.Run(Console.In);
            return 0;
        }
    }

    /// <summary>Turns the app's Console output into device lines starting with "[log] ".</summary>
    sealed class LogWriter : TextWriter
    {
        readonly StringBuilder line = new StringBuilder();
        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (line)
            {
                if (value == '\n') { Headless.Phone.Line("[log] " + line); line.Clear(); }
                else if (value != '\r') line.Append(value);
            }
        }
    }
}
