/*
 * Runs APP's diagnosis inside a StandInSystem whose copied system folder and registry value can be
 * broken on purpose. Break plants one fault for each faultable row. The tests check that a clean
 * run fills and colours every row and that planted faults fail exactly those rows. They also check
 * cancelling, the order of the repair dialogs, and the hosts and LSP parsing rules called
 * directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NorleLio.NET.NetRepairWin.CyberPHP_Dynamic;
using Xunit;

namespace NetRepairWin.Tests
{
    public class DiagnosisTests
    {
        // 可由替身制造故障的行：DHCP服务、HOSTS、浏览器配置、LSP协议
        private static readonly int[] Faultable = { 2, 4, 5, 6 };
        private const string Hosts = @"System32/drivers/etc/hosts";
        private const string Catalog = "stubstate/winsock.catalog";

        private static void Break(StandInSystem sys)
        {
            // Each write targets one faultable row: a non-localhost hosts line, ProxyEnable 1, a
            // STOPPED DHCP state file, and a provider DLL outside System32.
            File.AppendAllText(sys.File(Hosts), "0.0.0.0 ads.example\n");
            sys.SetProxyEnable(1);
            File.WriteAllText(sys.File("stubstate/Dhcp.state"), "STOPPED\n");
            File.AppendAllText(sys.File(Catalog), "Provider Path: C:\\Program Files\\Hook\\hook.dll\n");
        }

        [Fact]
        public void DiagnosisFillsEveryRowAndEachFaultFailsItsRow()
        {
            using (StandInSystem sys = new StandInSystem())
            using (LicenceServer server = new LicenceServer("wlzc_open"))
            using (APP app = Ui.NewApp(server))
            {
                // Rows outside Faultable depend on the real adapters, so only the faultable rows
                // must read 正常; the others are kept for comparison after the break.
                string[] clean = Ui.Diagnose(app);
                foreach (int i in Faultable)
                    Assert.Equal("正常", clean[i]);
                Assert.Equal(100, Ui.Field<ProgressBar>(app, "progressBar1").Value);
                Assert.Equal("全部诊断完成，请查看结果", Ui.Field<Label>(app, "lblStatus").Text);
                // Every row must end as 正常 or 异常, checked and green exactly when it is 正常, and
                // unchecked and red otherwise.
                foreach (ListViewItem row in Ui.Field<ListView>(app, "listViewNet").Items)
                {
                    bool ok = row.SubItems[2].Text == "正常";
                    Assert.True(ok || row.SubItems[2].Text == "异常");
                    Assert.Equal(ok, row.Checked);
                    Assert.Equal(ok ? Color.Green : Color.Red, row.SubItems[2].ForeColor);
                }

                Break(sys);
                string[] broken = Ui.Diagnose(app);
                // Faultable rows must flip to 异常 and every other row must match the clean run, so
                // no fault leaks into another row.
                for (int i = 0; i < 8; i++)
                    Assert.Equal(Faultable.Contains(i) ? "异常" : clean[i], broken[i]);
            }
        }

        [Fact]
        public void CancelStopsAfterTheCurrentCheck()
        {
            using (StandInSystem sys = new StandInSystem())
            using (LicenceServer server = new LicenceServer("wlzc_open"))
            using (APP app = Ui.NewApp(server))
            {
                // Cancel comes right after start; the test expects the worker to stop before the
                // eighth row is checked.
                Ui.Click(app, "btnStartCheck");
                Ui.Click(app, "btnCancelCheck");
                string[] rows = Ui.Finish(app);
                Assert.Equal("诊断已手动取消", Ui.Field<Label>(app, "lblStatus").Text);
                Assert.Equal("待检测", rows[7]);
            }
        }

        [Fact]
        public void RepairRunsOnlyAfterYesAndFixesTheFailedRows()
        {
            using (StandInSystem sys = new StandInSystem())
            using (LicenceServer server = new LicenceServer("wlzc_open"))
            using (APP app = Ui.NewApp(server))
            {
                DialogResult answer = DialogResult.OK;
                StringBuilder captions = new StringBuilder();
                using (Ui.AnswerDialogs(captions, f => f.DialogResult = answer))
                {
                    // The first Repair click comes before any diagnosis, and Break follows it, so
                    // APP has seen no fault yet.
                    Ui.Click(app, "btnRepair");
                    Break(sys);
                    // Without administrator rights both Repair clicks show 权限不足 and the fault
                    // stays, so the test checks that and stops.
                    if (!APP.IsAdmin())
                    {
                        Ui.Diagnose(app);
                        Ui.Click(app, "btnRepair");
                        Assert.Equal("权限不足|权限不足|", captions.ToString());
                        Assert.Equal("异常", Ui.Diagnose(app)[4]);
                        return;
                    }
                    // 诊断前没有异常项
                    Assert.Equal("提示|", captions.ToString());

                    Ui.Diagnose(app);
                    // Answering No to the 星河网络修复 prompt must leave every planted fault in place.
                    answer = DialogResult.No;
                    Ui.Click(app, "btnRepair");
                    Assert.Equal("提示|星河网络修复|", captions.ToString());
                    foreach (int i in Faultable)
                        Assert.Equal("异常", Ui.Diagnose(app)[i]);

                    // With Yes, the click adds its 星河网络修复 prompt followed by a 完成 dialog.
                    answer = DialogResult.Yes;
                    Ui.Click(app, "btnRepair");
                    Assert.Equal("提示|星河网络修复|星河网络修复|完成|", captions.ToString());
                }
                // The dialog timer has been disposed by now; a fresh diagnosis must show every
                // planted fault repaired.
                string[] after = Ui.Diagnose(app);
                foreach (int i in Faultable)
                    Assert.Equal("正常", after[i]);
            }
        }

        [Fact]
        public void HostsRules()
        {
            using (StandInSystem sys = new StandInSystem())
            {
                string hosts = sys.File(Hosts);
                // Comment lines, a blank line, a trailing comment and a tab separator are all
                // accepted.
                File.WriteAllText(hosts, "# 注释\n\n127.0.0.1 localhost # 本机\n::1\tlocalhost\n");
                Assert.True(NorleLio_nettoolsunit.CheckHostsFile());
                File.WriteAllText(hosts, "127.0.0.1 localhost ads.example\n");
                Assert.False(NorleLio_nettoolsunit.CheckHostsFile());
                File.WriteAllText(hosts, "192.0.2.1 localhost\n");
                Assert.False(NorleLio_nettoolsunit.CheckHostsFile());

                // Deleting the whole etc folder makes the check fail, so RepairHostsFile must
                // recreate the folder as well as the file.
                Directory.Delete(Path.GetDirectoryName(hosts), true);
                Assert.False(NorleLio_nettoolsunit.CheckHostsFile());
                NorleLio_nettoolsunit.RepairHostsFile();
                Assert.True(NorleLio_nettoolsunit.CheckHostsFile());
            }
        }

        [Fact]
        public void LspRules()
        {
            using (StandInSystem sys = new StandInSystem())
            {
                // A catalog with no DLL line fails, since at least one provider is required.
                File.WriteAllText(sys.File(Catalog), "Winsock Catalog Provider Entry\n");
                Assert.False(NorleLio_nettoolsunit.CheckLsp());
                // System32 写成本机绝对路径、大小写不同也算系统目录
                File.WriteAllText(sys.File(Catalog), "Provider Path: " + sys.Root + "/system32/mswsock.dll\n");
                Assert.True(NorleLio_nettoolsunit.CheckLsp());
            }
        }
    }
}
