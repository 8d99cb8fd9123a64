// The phone in the hand: what the console program (Program.cs) and the tests use. Start gives the
// app a storage folder (where AndroidFileService writes) and launches it in a load context
// of its own, so each start is a fresh app process with fresh statics, as on a phone. Commands
// are the lines of shared/phone.md; each returns the screen after it.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Phone
{
    public sealed class Handset : IDisposable
    {
        readonly Func<string, string> run;
        readonly Action stop;

        Handset(string storage)
        {
            Storage = storage;
            // AndroidFileService keeps its files in GetFolderPath(Personal): on Linux that is the
            // XDG documents folder, which the device's own user-dirs settings make the storage.
            var config = Path.Combine(storage, ".config");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + storage + "\"\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var app = new AppContext(Path.GetDirectoryName(typeof(Handset).Assembly.Location));
            var type = app.LoadFromAssemblyPath(typeof(Handset).Assembly.Location).GetType(typeof(Session).FullName);
            var session = Activator.CreateInstance(type);
            run = (Func<string, string>)type.GetMethod(nameof(Session.Do)).CreateDelegate(typeof(Func<string, string>), session);
            stop = (Action)type.GetMethod(nameof(Session.Stop)).CreateDelegate(typeof(Action), session);
            FirstFrame = ((Func<string>)type.GetMethod(nameof(Session.Frame)).CreateDelegate(typeof(Func<string>), session))();
            Screen = run("wait");
        }

        public string Storage { get; }

        // The screen right after MainActivity was created, before the app went idle.
        public string FirstFrame { get; }

        // The screen after the last command that was not refused.
        public string Screen { get; private set; }

        public static Handset Start(string storage) => new Handset(Path.GetFullPath(storage));

        // Runs a command line; gives the screen, or "! why" when the command was refused.
        public string Do(string command)
        {
            var text = run(command);
            if (!text.StartsWith("! "))
            {
                Screen = text;
            }
            return text;
        }

        public string Tap(string name) => Must("tap " + name);
        public string Type(string name, string text) => Must("type " + name + " " + text);
        public string Enter(string name) => Must("enter " + name);
        public string Pick(string name, string item) => Must("pick " + name + " " + item);
        public string Toggle(string name) => Must("toggle " + name);
        public string Date(string name, DateTime date) => Must("date " + name + " " + date.ToString("yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture));
        public string Row(int n, string list = null) => Must("row " + (list == null ? "" : list + " ") + n);
        public string Answer(string choice) => Must("answer " + choice);
        public string Back() => Must("back");
        public string Scan(string code) => Must("scan " + code);
        public string Wait() => Must("wait");

        // Waits (re-reading the screen) until it contains the text.
        public string WaitFor(string text, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text))
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("The screen never showed " + text + ":\n" + Screen);
                }
                Wait();
            }
            return Screen;
        }

        public void Dispose() => stop();

        string Must(string command)
        {
            var text = Do(command);
            if (text.StartsWith("! "))
            {
                throw new InvalidOperationException(command + " was refused: " + text.Substring(2) + "\n" + Screen);
            }
            return text;
        }

        // The app's own load context: the program's folder, with the framework shared.
        class AppContext : AssemblyLoadContext
        {
            readonly string folder;

            public AppContext(string folder) : base("app")
            {
                this.folder = folder;
            }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(folder, name.Name + ".dll");
                bool framework = File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), name.Name + ".dll"));
                return !framework && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
