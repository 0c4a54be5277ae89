using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    /// <summary>
    /// A copy of the built kit in a folder of its own, with its own registry and event log,
    /// whose Setup.exe runs under Mono as the README's start command runs it.
    /// </summary>
    sealed class Kit : IDisposable
    {
        static readonly string Repo = FindRepo();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "kit-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Answered = new List<string>();
        readonly List<Process> Started = new List<Process>();

        public Kit(string ImageVersion = "7.2.1234")
        {
            foreach (string Part in new[] { "bin", "packages", "msiexec" })
                Copy(Path.Combine(Repo, "kit", Part), Path.Combine(Root, Part));
            Copy(Path.Combine(Repo, "stubs", "registry"), Path.Combine(Root, "registry"));
            string Seed = Path.Combine(Root, "registry", "LocalMachine", "software", "drariromotion", "values.xml");
            File.WriteAllText(Seed, File.ReadAllText(Seed).Replace("7.2.1234", ImageVersion));
        }

        public Process Start(params string[] Args)
        {
            return Mono(Path.Combine(Root, "bin", "Setup.exe"), Args);
        }

        /// <summary>Installs a package with the kit's MsiExec.exe, as if it had been installed before.</summary>
        public void Install(string Package)
        {
            Mono(Path.Combine(Root, "msiexec", "MsiExec.exe"), "/i", Package).WaitForExit();
        }

        Process Mono(string Program, params string[] Args)
        {
            ProcessStartInfo Info = new ProcessStartInfo("mono",
                string.Join(" ", new[] { Program }.Concat(Args).Select(a => "\"" + a + "\"")));
            Info.UseShellExecute = false;
            Info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            Info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Root, "eventlog");
            Info.EnvironmentVariables["PATH"] = Path.Combine(Root, "msiexec") + ":" + Environment.GetEnvironmentVariable("PATH");
            Process Child = Process.Start(Info);
            Started.Add(Child);
            return Child;
        }

        /// <summary>Runs Setup.exe to its end, answering each message box with its default button.</summary>
        public int Run(params string[] Args)
        {
            Process Setup = Start(Args);
            Wait(() => { AnswerMessageBox(); return Setup.HasExited; });
            return Setup.ExitCode;
        }

        /// <summary>Presses Return on an open message box; its caption goes to Answered.</summary>
        public bool AnswerMessageBox()
        {
            if (!Visible("OK") && !Visible("Yes")) return false;
            Answered.AddRange(Xdotool("search --onlyvisible --name . getwindowname %@").Split('\n'));
            Xdotool("key Return");
            Thread.Sleep(300);
            return true;
        }

        static string Find(string Name)
        {
            return Xdotool("search --onlyvisible --name \"^" + Name + "$\"");
        }

        public static bool Visible(string Name)
        {
            return Find(Name).Length > 0;
        }

        public static void WaitFor(string Name)
        {
            Wait(() => Visible(Name));
        }

        /// <summary>Left click at a point given from the top left of the window of that name.</summary>
        public static void Click(string Name, int X, int Y)
        {
            WaitFor(Name);
            string Id = Find(Name).Split('\n')[0];
            Xdotool("mousemove --window " + Id + " " + X + " " + Y + " click 1");
        }

        public static void Wait(Func<bool> Done, int Seconds = 30)
        {
            DateTime End = DateTime.Now.AddSeconds(Seconds);
            while (!Done())
            {
                if (DateTime.Now > End) throw new TimeoutException();
                Thread.Sleep(250);
            }
        }

        /// <summary>The kits recorded under MaintenanceKitInfor, as Windows Installer left them.</summary>
        public string[] Kits()
        {
            string Values = Path.Combine(Root, "registry", "LocalMachine", "software", "drariromotion", "maintenancekitinfor", "values.xml");
            if (!File.Exists(Values)) return new string[0];
            return XDocument.Load(Values).Root.Elements("value").Select(v => (string)v.Attribute("name")).OrderBy(n => n).ToArray();
        }

        public string EventLog()
        {
            string Folder = Path.Combine(Root, "eventlog");
            return Directory.Exists(Folder)
                ? string.Join("\n", Directory.GetFiles(Folder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";
        }

        static string Xdotool(string Args)
        {
            using (Process Tool = Process.Start(new ProcessStartInfo("xdotool", Args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string Output = Tool.StandardOutput.ReadToEnd().Trim();
                Tool.WaitForExit();
                return Output;
            }
        }

        static void Copy(string From, string To)
        {
            Directory.CreateDirectory(To);
            foreach (string Dir in Directory.GetDirectories(From))
                Copy(Dir, Path.Combine(To, Path.GetFileName(Dir)));
            foreach (string File in Directory.GetFiles(From))
                System.IO.File.Copy(File, Path.Combine(To, Path.GetFileName(File)));
        }

        static string FindRepo()
        {
            string Dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Dir, "Setup.slnx"))) Dir = Path.GetDirectoryName(Dir.TrimEnd('/'));
            return Dir;
        }

        public void Dispose()
        {
            foreach (Process Setup in Started)
            {
                if (!Setup.HasExited) Setup.Kill();
                Setup.Dispose();
            }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
