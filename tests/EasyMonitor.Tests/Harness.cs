using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyMonitor.Tests
{
    /// <summary>
    /// All window work runs on one thread, like the program's own UI thread.
    /// </summary>
    static class Ui
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // Mono's file dialog falls back to the desktop folder when the folder it remembers is gone,
            // and asks with a message box when that is missing too.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
            Thread t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }

        /// <summary>Pumps the message loop until the condition holds; fails after the time given.</summary>
        public static void PumpUntil(Func<bool> condition, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            PumpUntil(() => sw.ElapsedMilliseconds >= ms, ms + 1000);
        }

        /// <summary>Answers the next modal window with the given title: answer acts on it and closes it.</summary>
        public static System.Windows.Forms.Timer OnDialog(string title, Action<Form> answer)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Text == title)
                    {
                        t.Stop();
                        t.Dispose();
                        answer(f);
                        return;
                    }
                }
            };
            t.Start();
            return t;
        }

        /// <summary>Answers the next file dialog with the path, as a user types it and presses Save or Open.</summary>
        public static void OnFileDialog(string title, string path)
        {
            OnDialog(title, f =>
            {
                f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                return o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>
    /// The bus stand-in stubs/smibus with the motors given as manu:type:id:slave.
    /// </summary>
    sealed class Bus : IDisposable
    {
        private readonly Process process;
        public readonly string Port;

        public Bus(params string[] motors)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Port = Path.Combine(Path.GetTempPath(), "ttySMI" + Guid.NewGuid().ToString("N").Substring(0, 8));
            ProcessStartInfo psi = new ProcessStartInfo("python3",
                Path.Combine(root, "stubs/smibus/smibus.py") + " " + Port + " " + String.Join(" ", motors));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            Assert.StartsWith("ready", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// FormMain as the program starts it (working folder with CSV/), its port set to the stand-in.
    /// </summary>
    sealed class MainWindow : IDisposable
    {
        public readonly FormMain Form;
        private readonly Bus bus;

        public MainWindow(bool bShowSniffer, params string[] motors)
        {
            bus = new Bus(motors);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Properties.Settings.Default.ComPort = bus.Port;
            Form = new FormMain(bShowSniffer);
            Form.Show();
            Ui.PumpUntil(() => Get<System.IO.Ports.SerialPort>("serialPort").IsOpen);
        }

        public MainWindow(params string[] motors) : this(false, motors)
        {
        }

        public T Get<T>(string name)
        {
            return Ui.Get<T>(Form, name);
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        /// <summary>Chooses the manufacturer and ticks exactly the slave addresses given.</summary>
        public void Select(int manu, params int[] slaves)
        {
            Get<ControlManufacturer>("controlManufacturer").Selection = manu;
            ControlSlaveAddr addr = Get<ControlSlaveAddr>("controlSlaveAddr");
            addr.Selection = -1;
            foreach (Control c in addr.Controls)
                ((CheckBox)c).Checked = Array.IndexOf(slaves, int.Parse(c.Text)) >= 0;
        }

        /// <summary>Clicks the grid's cell as a user does, types the text and presses Enter for the next row.</summary>
        public void Type(string grid, int row, int column, string text)
        {
            DataGrid dg = Get<DataGrid>(grid);
            System.Drawing.Rectangle r = dg.GetCellBounds(row, column);
            Ui.Call(dg, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, r.X + 2, r.Y + 2, 0));
            TextBox tb = ((DataGridTextBoxColumn)dg.TableStyles[0].GridColumnStyles[column]).TextBox;
            // each key as the message loop hands it on: to PreProcessMessage, else to the window
            foreach (Message key in text.Select(c => Message.Create(tb.Handle, 0x0102, (IntPtr)c, IntPtr.Zero))
                .Concat(new[] { Message.Create(tb.Handle, 0x0100, (IntPtr)Keys.Enter, IntPtr.Zero) }))
            {
                Message m = key;
                if (!tb.PreProcessMessage(ref m))
                    Ui.Call(tb, "WndProc", m);
            }
        }

        /// <summary>Waits until every request has been sent and answered.</summary>
        public void WaitIdle(int ms = 10000)
        {
            Ui.PumpUntil(() => Ui.Get<Smi.MessageQueue>(Form, "msgQueue").Count == 0
                && !Get<System.Timers.Timer>("timer").Enabled, ms);
        }

        /// <summary>The log's lines, each as "request | answer".</summary>
        public string[] Log
        {
            get
            {
                ListView lv = Get<ListView>("lvLog");
                string[] lines = new string[lv.Items.Count];
                for (int i = 0; i < lines.Length; i++)
                {
                    ListViewItem item = lv.Items[i];
                    lines[i] = item.SubItems[1].Text + " | " + (item.SubItems.Count > 2 ? item.SubItems[2].Text : "");
                }
                return lines;
            }
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            bus.Dispose();
        }
    }
}
