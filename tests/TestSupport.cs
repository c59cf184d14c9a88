/*
 * Ui reads APP's private fields by reflection, clicks its buttons, pumps messages until its
 * BackgroundWorker finishes, and answers modal dialogs from a timer. LicenceServer is a one-shot
 * loopback HTTP endpoint used as the default web proxy, so APP's licence request is captured and
 * answered with a fixed body. StandInSystem copies stubs/windows to a temp folder, points
 * SystemRoot at it, puts stubs/bin at the front of PATH and sets ProxyEnable to 0. Its Dispose
 * restores all of these. These changes are process-wide, so each test scopes them with using
 * blocks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NorleLio.NET.NetRepairWin.CyberPHP_Dynamic;

// 窗体测试共用一个消息循环，不能并行
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NetRepairWin.Tests
{
    static class Ui
    {
        public static T Field<T>(object obj, string name)
        {
            // Searches instance fields, including non-public ones; a wrong name yields a null
            // FieldInfo and throws on GetValue, and a wrong T throws on the cast.
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        // 启动 APP，许可请求由本机的 server 应答
        public static APP NewApp(LicenceServer server)
        {
            // Every request that uses the default proxy now goes to the server's loopback port,
            // whatever host the URL names.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
            APP app = new APP();
            // Show displays the form without blocking; the message pumping in Ui then runs it.
            app.Show();
            return app;
        }

        // 处理消息直到条件成立
        public static bool PumpUntil(Func<bool> done, int seconds = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // After the timeout this returns false instead of throwing; the 10 ms sleep keeps the
            // loop from spinning.
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        // 模态框出现时交给 answer 处理（按出现顺序记下标题）
        public static System.Windows.Forms.Timer AnswerDialogs(StringBuilder captions, Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread, and that thread keeps running under a
            // dialog's modal loop, so dialogs opened with ShowDialog still get answered.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Only visible modal forms other than APP count, and at most one is handled
                    // per tick, so captions are recorded in the order the dialogs appear.
                    if (f is APP || !f.Visible || f.Modal == false)
                        continue;
                    captions.Append(f.Text).Append('|');
                    answer(f);
                    return;
                }
            };
            timer.Start();
            // The caller disposes the returned timer, which stops the answering.
            return timer;
        }

        public static string[] Statuses(APP app)
        {
            ListView list = Field<ListView>(app, "listViewNet");
            string[] result = new string[list.Items.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = list.Items[i].SubItems[2].Text;
            return result;
        }

        public static void Click(APP app, string button)
        {
            Field<Button>(app, button).PerformClick();
        }

        public static string[] Diagnose(APP app)
        {
            Click(app, "btnStartCheck");
            return Finish(app);
        }

        // 等后台检测结束，返回各行状态
        public static string[] Finish(APP app)
        {
            // The checks run on this worker, and pumping lets its progress and completion events
            // reach the form.
            BackgroundWorker worker = Field<BackgroundWorker>(app, "bgWorkerNetCheck");
            // The test fails if the worker is still busy after 60 seconds.
            Xunit.Assert.True(PumpUntil(() => !worker.IsBusy));
            // One more pump handles messages posted as the worker finished, before the statuses
            // are read.
            Application.DoEvents();
            return Statuses(app);
        }
    }

    // 本机的许可服务器：作为代理接收请求，记下请求行并回复指定内容
    class LicenceServer : IDisposable
    {
        /// <summary>
        /// Port 0 asks the system for a free loopback port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Written on the listener thread; it stays null if no request arrived.
        /// </summary>
        public string RequestLine;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public LicenceServer(string reply)
        {
            listener.Start();
            // Serves exactly one connection: it reads the request line, skips headers up to the
            // blank line, then replies 200 and closes.
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        RequestLine = reader.ReadLine();
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        // Content-Length counts UTF-8 bytes, so "正文" gives 6, not 2.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception) { }
            });
            // A background thread cannot keep the test process alive if no request ever arrives.
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    // 替身系统目录的副本（stubs/windows），命令替身在 PATH 最前；结束时恢复注册表
    class StandInSystem : IDisposable
    {
        private const string SettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// Holds ProxyEnable as it was found, or null if it was absent, so Dispose can restore it
        /// or delete it.
        /// </summary>
        private readonly object savedProxy;
        private readonly string savedRoot = Environment.GetEnvironmentVariable("SystemRoot");
        private readonly string savedPath = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// Each instance gets its own folder in the temp directory.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "netrepair-" + Guid.NewGuid().ToString("N"));

        public StandInSystem()
        {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until a parent holds a stubs directory.
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs");
            Copy(Path.Combine(stubs, "windows"), Root);
            Environment.SetEnvironmentVariable("SystemRoot", Root);
            // stubs/bin is placed ahead of the saved PATH, which Dispose puts back.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + Path.PathSeparator + savedPath);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                savedProxy = key.GetValue("ProxyEnable");
                // The proxy is forced off so every test starts from the same value.
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
            }
        }

        public string File(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public void SetProxyEnable(int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                key.SetValue("ProxyEnable", value, RegistryValueKind.DWord);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                System.IO.File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                // A value that was absent before is deleted, and passing false means a missing
                // value does not throw.
                if (savedProxy == null)
                    key.DeleteValue("ProxyEnable", false);
                else
                    key.SetValue("ProxyEnable", savedProxy);
            }
            Environment.SetEnvironmentVariable("SystemRoot", savedRoot);
            Environment.SetEnvironmentVariable("PATH", savedPath);
            // Deleting Root recursively removes every file the test changed under it.
            Directory.Delete(Root, true);
        }
    }
}
