using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using dorredex;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AssemblyFixture(typeof(dorredex.Tests.PayServerFixture))]

namespace dorredex.Tests
{
    /// <summary>
    /// Starts the pay server stand-in (stubs/PayServer) on 127.0.0.1:18911 for the whole run.
    /// </summary>
    public class PayServerFixture : IDisposable
    {
        private readonly Process _server;

        public PayServerFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "PayServer")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            string dll = Path.Combine(dir, "stubs", "PayServer", "bin", "Debug", "net10.0", "PayServer.dll");
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Till.Partner + " " + Till.Key + " " + Till.FreeLimit);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            _server = Process.Start(psi);
            string first = _server.StandardOutput.ReadLine();
            Assert.True(first != null && first.Contains("listening"), "pay server stand-in did not start");
            _server.StandardOutput.ReadToEndAsync();
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }

    /// <summary>
    /// Plays the till: writes DorreDex.ini, starts the program's code as Program.Main joins it,
    /// drives the pay form and reads back what the program wrote.
    /// </summary>
    public static class Till
    {
        public const string Partner = "2088000000000001";
        public const string Key = "testkey";
        public const string FreeLimit = "100";
        public const string PayCode = "281234567890123456";

        public static string IniFile { get { return Path.Combine(Application.StartupPath, "DorreDex.ini"); } }

        public static string LastQueryFile { get { return Path.Combine(Application.StartupPath, GParam.LastQueryOrderIni); } }

        public static string LogFile { get { return Path.Combine(Application.StartupPath, DateTime.Now.ToString("yyyyMMdd") + ".log"); } }

        /// <summary>
        /// Writes a sale of 12.50 to DorreDex.ini, with "Key=Value" lines replacing the defaults
        /// and a bare "Key" leaving that key out, sets the program's statics as a new process has
        /// them, then runs GInit.InitSystem with args.
        /// </summary>
        public static long StartWith(string[] args, params string[] lines)
        {
            Dictionary<string, string> ini = new Dictionary<string, string>
            {
                { "AppName", "收银系统" }, { "DemoFlag", "0" }, { "CusName", "测试公司" }, { "BranchNo", "0001" },
                { "PosOpState", "1" }, { "FlowNo", "100001" }, { "AliFlowNo", "" }, { "PayAmt", "12.50" }
            };
            foreach (string line in lines)
            {
                string[] kv = line.Split(new[] { '=' }, 2);
                if (kv.Length == 2)
                    ini[kv[0]] = kv[1];
                else
                    ini.Remove(kv[0]);
            }
            File.WriteAllText(IniFile, "[DorreDex]\r\n" + string.Concat(ini.Select(kv => kv.Key + "=" + kv.Value + "\r\n")));
            File.Delete(LastQueryFile);
            FrmChild._isCancel = true;
            FrmPayBarCode._returnMoney = 0;
            FrmPayBarCode._returnMemo = "";
            GParam.InArgs = args;
            return GInit.InitSystem();
        }

        public static long Start(params string[] lines)
        {
            return StartWith(new[] { "127.0.0.1", Partner, Key, "00000001" }, lines);
        }

        public static string Read(string key)
        {
            return GInit.GetLocalSysParam("DorreDex", key, "", IniFile);
        }

        /// <summary>
        /// Mono's WinForms posts every BackgroundWorker completion to the thread that first made
        /// a form, so all the forms of the run live on this one UI thread.
        /// </summary>
        private static readonly BlockingCollection<Action> _uiJobs = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> jobs = new BlockingCollection<Action>();
            Thread ui = new Thread(() =>
            {
                foreach (Action job in jobs.GetConsumingEnumerable())
                    job();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            return jobs;
        }

        /// <summary>
        /// Runs the pay form on the UI thread as Program.Main does, answers every message box with
        /// answer, runs steps on the calling thread once the form is up and waits for the
        /// program's message loop to end. Returns the log lines written meanwhile and the number
        /// of message boxes shown.
        /// </summary>
        public static string Run(Action<FrmPayBarCode> steps, DialogResult answer, out int boxes)
        {
            long logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            FrmPayBarCode form = null;
            int shownBoxes = 0;
            ManualResetEvent up = new ManualResetEvent(false);
            ManualResetEvent ended = new ManualResetEvent(false);
            _uiJobs.Add(() =>
            {
                form = new FrmPayBarCode(GParam.PayAmt, GParam.FlowNo);
                form.Shown += (s, e) => up.Set();
                System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
                answerer.Interval = 200;
                answerer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        shownBoxes++;
                        box.DialogResult = answer;
                    }
                };
                answerer.Start();
                Application.Run(form);
                answerer.Dispose();
                ended.Set();
                up.Set();
            });
            up.WaitOne(30000);
            try
            {
                Activate(form);
            }
            catch (InvalidOperationException)
            {
                // the program closed the form while it loaded
            }
            if (steps != null && !ended.WaitOne(0))
                steps(form);
            bool done = ended.WaitOne(60000);
            if (!done)
                form.BeginInvoke((Action)Application.Exit);
            boxes = shownBoxes;
            Assert.True(done, "the program did not end");
            using (FileStream fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(logStart, SeekOrigin.Begin);
                return new StreamReader(fs, Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// Runs work on the UI thread and returns its result.
        /// </summary>
        public static T OnUi<T>(Func<T> work)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            _uiJobs.Add(() =>
            {
                try { result = work(); }
                catch (Exception ex) { error = ex; }
                done.Set();
            });
            done.WaitOne();
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        public static string Run(Action<FrmPayBarCode> steps)
        {
            int boxes;
            return Run(steps, DialogResult.OK, out boxes);
        }

        public static T Get<T>(FrmPayBarCode form, Func<T> read)
        {
            return (T)form.Invoke(read);
        }

        public static Control Find(FrmPayBarCode form, string name)
        {
            return Get(form, () => form.Controls.Find(name, true)[0]);
        }

        /// <summary>
        /// Clicks a key of the pay form's on-screen keypad with the mouse.
        /// </summary>
        public static void Press(FrmPayBarCode form, string key)
        {
            Control keyBoard = Find(form, "keyBoard1");
            Click(form, Get(form, () => keyBoard.Controls.Cast<Control>().First(c => c.Text == key)));
        }

        /// <summary>
        /// Clicks the picture at the keypad's right, the form's way out.
        /// </summary>
        public static void ClickExit(FrmPayBarCode form)
        {
            Click(form, Find(form, "pictureBox1"));
        }

        /// <summary>
        /// Clicks a control of the pay form or of a window it opened with the mouse.
        /// </summary>
        public static void Click(FrmPayBarCode form, Control control)
        {
            System.Drawing.Point p = Get(form, () => control.PointToScreen(new System.Drawing.Point(control.Width / 2, control.Height / 2)));
            Xdotool("mousemove " + p.X + " " + p.Y + " click 1");
        }

        private static void Xdotool(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
            Thread.Sleep(300);
        }

        /// <summary>
        /// Scans a payment code into the bar-code box and presses the keypad's Enter.
        /// </summary>
        public static void Scan(FrmPayBarCode form, string code)
        {
            Control box = Find(form, "txtBarCode");
            form.Invoke((Action)(() => { box.Text = code; box.Focus(); }));
            Press(form, "确认");
        }

        /// <summary>
        /// Brings the form to the front and waits until it is the active window, as a cashier's
        /// click on it would.
        /// </summary>
        public static void Activate(FrmPayBarCode form)
        {
            for (int i = 0; i < 50 && !Get(form, () => { form.Activate(); return Form.ActiveForm == form; }); i++)
                Thread.Sleep(100);
        }

        public static void Esc(FrmPayBarCode form)
        {
            Activate(form);
            Xdotool("key Escape");
        }

        /// <summary>
        /// Waits until the pay form's message line reads something, and returns it.
        /// </summary>
        public static string Message(FrmPayBarCode form)
        {
            Control label = Find(form, "lblMessage");
            for (int i = 0; i < 150 && !Get(form, () => label.Visible); i++)
                Thread.Sleep(200);
            return Get(form, () => label.Text);
        }

        /// <summary>
        /// A request as the program builds it: partner, key, flow_no and amount inside request_data.
        /// </summary>
        public static PayInfo Request(string flowNo, decimal amount, string barCode = PayCode)
        {
            StringBuilder data = new StringBuilder(2048);
            Assert.True(GInit.RsaEncrypt(Partner + "\n" + Key + "\n" + flowNo + "\n" + amount, data, 2048));
            return new PayInfo { bar_code = barCode, request_data = data.ToString() };
        }

        public static ReturnQueryInfo Post(string service, PayInfo request)
        {
            return JsonConvert.DeserializeObject<ReturnQueryInfo>(MU.HttpReq("http://127.0.0.1:18911/PayServer/" + service, JsonConvert.SerializeObject(request)));
        }

        /// <summary>
        /// The buyer's phone: confirms ("Pay") or closes ("Close") the waiting trade of code.
        /// </summary>
        public static void Buyer(string action, string code)
        {
            new WebClient().UploadString("http://127.0.0.1:18911/Buyer/" + action + "?bar_code=" + code, "");
        }

        public static string NewFlowNo()
        {
            return "T" + DateTime.Now.Ticks;
        }

        /// <summary>
        /// A payment code of its own, so that the buyer's phone finds this test's trade.
        /// </summary>
        public static string NewPayCode()
        {
            return "28" + (DateTime.Now.Ticks % 10000000000000000L).ToString("D16");
        }

        /// <summary>
        /// Waits until the program has written Ali1LastQueryOrder.ini, that is, it polls.
        /// </summary>
        public static void WaitForPolling()
        {
            for (int i = 0; i < 100 && !File.Exists(LastQueryFile); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(LastQueryFile), "the program does not poll");
        }

        /// <summary>
        /// A server on prefix that answers every request with reply(path), for replies the
        /// stand-in never gives.
        /// </summary>
        public static IDisposable Fake(string prefix, Func<string, string> reply)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(reply(ctx.Request.Url.AbsolutePath));
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });
            server.IsBackground = true;
            server.Start();
            return listener;
        }
    }
}
