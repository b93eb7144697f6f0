using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using belmeVio.Panels.Folders;
using CoreLib.Class;
using CoreLib.Connections;
using CoreLib.IniMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the settings and texts once, from the output folder, as the host program does at start.
    /// </summary>
    public static class Env
    {
        public const string MapFile = "maps/sample_map.ini";

        static Env()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Mono keeps one marshaling control for every WindowsFormsSynchronizationContext, made on the
            // first thread that makes a control: that must be the UI thread, as in the host program.
            Ui.Run(() => { });
            LanguageManager.InitTextFromIniFile();
            HelpText.InitTextFromIniFile();
            xControls.Class.LocalToolTipManager.InitTextFromIniFile();
        }

        public static void Init() { }

        public static BelmevioMap NewMap()
        {
            Init();
            return new BelmevioMap(MapFile);
        }

        public static string LogFolder
        {
            get { return Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, "log"); }
        }

        public static string ReadShared(string path)
        {
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(s).ReadToEnd();
        }
    }

    /// <summary>
    /// One UI thread with a message loop, as the host's; code that makes controls or starts the
    /// connection runs there, so BelmeVioConnection posts its callbacks to it.
    /// </summary>
    public static class Ui
    {
        private static Form form;
        private static Thread thread;

        static Ui()
        {
            // The thread touches no static of this class: it would wait for this constructor.
            var ready = new ManualResetEventSlim();
            Form uiForm = null;
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                uiForm = new Form();
                IntPtr handle = uiForm.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            form = uiForm;
        }

        public static bool OnUiThread { get { return Thread.CurrentThread == thread; } }

        public static T Run<T>(Func<T> f)
        {
            return (T)form.Invoke(f);
        }

        public static void Run(Action a)
        {
            form.Invoke(a);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        public static T Find<T>(Control parent, string name = null) where T : Control
        {
            return All(parent).OfType<T>().First(c => name == null || c.Name == name);
        }

        /// <summary>
        /// Shows the control in a form, as a caller's page would.
        /// </summary>
        public static Form Show(Control c)
        {
            Form f = new Form { Width = 500, Height = 400 };
            c.Dock = DockStyle.Fill;
            f.Controls.Add(c);
            f.Show();
            return f;
        }
    }

    /// <summary>
    /// The panel stand-in (stubs/panel.sh), its printed lines kept.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn(params string[] args)
        {
            Env.Init();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "panel.sh"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var info = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "panel.sh") + "\" " + string.Join(" ", args) + " --map " + Env.MapFile)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            WaitFor(l => l.StartsWith("panel on"), 30);
        }

        public string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        public void WaitFor(Func<string, bool> match, int seconds, int count = 1)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (Lines.Count(match) < count)
            {
                Assert.True(DateTime.Now < end, "stand-in did not print the line awaited");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(10000);
        }
    }

    /// <summary>
    /// What one read or write request gave back.
    /// </summary>
    public class SyncResult
    {
        public MapItem[] Items;
        public int ErrType;
        public string ErrMessage;
        public bool OnUiThread;
        public List<int> Progress = new List<int>();
        public bool Done;
    }

    public static class Sync
    {
        public static SyncResult Read(BelmeVioConnection conn, MapItem[] items, int panel, BelmevioMap map, Action<CancelSyncOperation> started = null, int seconds = 60)
        {
            var r = new SyncResult();
            var done = new ManualResetEventSlim();
            Ui.Run(() =>
            {
                CancelSyncOperation op = conn.RequestRead(items, (byte)panel, map, (t, m) => { r.ErrType = t; r.ErrMessage = m; done.Set(); },
                    res => { r.Items = res; r.OnUiThread = Ui.OnUiThread; done.Set(); }, p => r.Progress.Add(p));
                started?.Invoke(op);
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(seconds)), "no answer to the read");
            return r;
        }

        public static SyncResult Write(BelmeVioConnection conn, MapItem[] items, int panel)
        {
            var r = new SyncResult();
            var done = new ManualResetEventSlim();
            Ui.Run(() => conn.RequestWrite(items, (byte)panel, (t, m) => { r.ErrType = t; r.ErrMessage = m; done.Set(); },
                () => { r.Done = true; done.Set(); }));
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "no answer to the write");
            return r;
        }
    }

    /// <summary>
    /// The panel stand-in on the serial link COM9, pointed at by the user setting USB_BELMEVIO, and
    /// the connection's one instance; networked panel 9 is offline.
    /// </summary>
    public sealed class LinkFixture : IDisposable
    {
        public StandIn Panel;
        public BelmeVioConnection Conn;

        public LinkFixture()
        {
            Env.Init();
            ConfigManager.GetInstance().SetByTagName("USB_BELMEVIO", "COM9");
            Panel = new StandIn("COM9", "--offline", "9");
            Conn = Ui.Run(() => BelmeVioConnection.GetInstance());
        }

        public void Dispose()
        {
            Conn.CloseConnectionLayer();
            Conn.doDisconnect();
            Panel.Dispose();
        }
    }

    [CollectionDefinition("link")]
    public class LinkCollection : ICollectionFixture<LinkFixture>
    {
    }
}
