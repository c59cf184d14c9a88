/*
 * Drives APP end to end against a loopback LicenceServer set as the default web proxy, so the
 * licence request goes to it and its reply decides what APP does. The tests cover the eight
 * initial 待检测 rows and the fields the request carries. A wlzc_close reply must show frm_expire
 * with this machine's serial and the window must be gone. Other replies must leave the window
 * open. The tests also cover SimpleHttp's body-or-message result and the footer links reaching
 * Process.Start.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NorleLio.NET.CleanToolWin.NorlelioPHP;
using NorleLio.NET.NetRepairWin.CyberPHP_Dynamic;
using Xunit;

namespace NetRepairWin.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsEightRowsWaitingAndReady()
        {
            using (LicenceServer server = new LicenceServer("wlzc_open"))
            using (APP app = Ui.NewApp(server))
            {
                Assert.Equal(new[] { "待检测", "待检测", "待检测", "待检测", "待检测", "待检测", "待检测", "待检测" }, Ui.Statuses(app));
                Assert.Equal("就绪", Ui.Field<Label>(app, "lblStatus").Text);
            }
        }

        // 与 Program.Main 一样运行 APP；2 秒后仍在运行就关闭窗口并返回 true
        private static bool RunAsMain(LicenceServer server, StringBuilder captions, Action<Form> answer)
        {
            bool stayed = false;
            using (Ui.AnswerDialogs(captions, answer))
            {
                // This is set before APP is constructed, so any licence request APP makes goes to
                // this server.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
                using (APP app = new APP())
                {
                    Timer guard = new Timer { Interval = 2000 };
                    // The 2-second tick records whether the form is still visible and closes it;
                    // if APP closed itself earlier, Run has returned, the guard is stopped and
                    // stayed remains false.
                    guard.Tick += (s, e) => { guard.Stop(); stayed = app.Visible; app.Close(); };
                    guard.Start();
                    Application.Run(app);
                    guard.Stop();
                }
            }
            return stayed;
        }

        [Fact]
        public void LicenceRequestCarriesClientAndOtherReplyKeepsWindow()
        {
            StringBuilder captions = new StringBuilder();
            using (LicenceServer server = new LicenceServer("anything else"))
            {
                // The answer would close any dialog, but the caption check below expects that none
                // appeared.
                Assert.True(RunAsMain(server, captions, f => f.Close()));
                // Unescaped so the Chinese name and serial match as plain text; a proxied request
                // line carries the absolute URL after GET.
                string line = Uri.UnescapeDataString(server.RequestLine);
                Assert.StartsWith("GET http://", line);
                Assert.Contains("&software=东方NorleLioNetRepairWin", line);
                Assert.Contains("&client_mac=" + MacHelper.GetFirstPhysicalMac() + "&", line);
                // The trailing space shows client_sn is the last query field, since the request
                // line continues with " HTTP/1.1".
                Assert.Contains("&client_sn=" + CyberinLicHelper.Get() + " ", line);
            }
            Assert.Equal("", captions.ToString());
        }

        [Fact]
        public void LicenceCloseReplyShowsSerialAndEndsProgram()
        {
            StringBuilder captions = new StringBuilder();
            string shownSerial = null;
            using (LicenceServer server = new LicenceServer("wlzc_close"))
            {
                // The answer copies the text box value from the dialog and presses its OK button;
                // the window must then be gone before the guard fires.
                Assert.False(RunAsMain(server, captions, f =>
                {
                    foreach (Control c in f.Controls)
                        if (c is TextBox) shownSerial = c.Text;
                    f.AcceptButton.PerformClick();
                }));
            }
            // Exactly one modal dialog appeared, captioned 使用期限结束.
            Assert.Equal("使用期限结束|", captions.ToString());
            Assert.Equal(CyberinLicHelper.Get(), shownSerial);
        }

        [Fact]
        public void SimpleHttpReturnsBodyOrErrorText()
        {
            using (LicenceServer server = new LicenceServer("正文"))
            {
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
                // The proxy receives the request, so the license.example host is never resolved.
                Assert.Equal("正文", SimpleHttp.OpenReadWithHttpsByInnerAgent("http://license.example/x", "", "UTF-8", "GET"));
            }
            // 已关闭的端口：返回错误信息而不抛出
            using (LicenceServer closed = new LicenceServer(""))
            {
                // Disposing stops the listener, so nothing accepts on that port any more.
                closed.Dispose();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", closed.Port);
                string text = SimpleHttp.OpenReadWithHttpsByInnerAgent("http://license.example/x", "a=1", "UTF-8", "POST");
                // Only a non-empty result is required, since the error text depends on the
                // platform.
                Assert.False(string.IsNullOrEmpty(text));
            }
        }

        [Fact]
        public void FooterLinksReachTheBrowserCall()
        {
            using (LicenceServer server = new LicenceServer("wlzc_open"))
            using (APP app = Ui.NewApp(server))
            {
                LinkLabel footer = Ui.Field<LinkLabel>(app, "linkLabelFooter");
                // The handler is private, so it is reached by reflection and invoked once for each
                // link with that link in the event args.
                MethodInfo handler = typeof(APP).GetMethod("linkLabelFooter_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (LinkLabel.Link link in footer.Links)
                {
                    // 打开网址由宿主负责：在 Mono 下 Process.Start 会抛出，只要求走到那一步
                    Exception ex = Record.Exception(() => handler.Invoke(app, new object[] { footer, new LinkLabelLinkClickedEventArgs(link) }));
                    // Invoke wraps the handler's exception, so the stack trace checked is the
                    // inner one.
                    if (ex != null)
                        Assert.Contains("System.Diagnostics.Process.Start", ex.InnerException.StackTrace);
                }
            }
        }
    }
}
