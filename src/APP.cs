/*
 * Builds the network-repair window: a checkable list of eight diagnostic items, buttons to
 * diagnose, cancel and repair, a progress bar, a status label and a two-link footer. The
 * constructor builds the controls, wires a BackgroundWorker, fills the list, then makes a blocking
 * license request that can end the application. A diagnosis run walks the shared item list on the
 * worker thread and pushes each status change to the UI thread. The repair button reads the
 * statuses left by the last run and calls a repair routine only for items marked abnormal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows.Forms;

namespace NorleLio.NET.NetRepairWin.CyberPHP_Dynamic
{
    public class APP : Form
    {
        /// <summary>
        /// Runs the diagnostics off the UI thread; it supports cancellation and progress reports,
        /// and its handlers are attached in the constructor.
        /// </summary>
        private BackgroundWorker bgWorkerNetCheck;
        private System.ComponentModel.IContainer components = null;
        private ListView listViewNet;
        private Button btnStartCheck;
        private Button btnCancelCheck;
        private ProgressBar progressBar1;
        private Label lblStatus;
        // 检测项数据结构
        public class NetCheckItem
        {
            /// <summary>
            /// Matched by exact string in RunSingleCheck and btnRepair_Click, so renaming a title
            /// silently changes which check and repair it gets.
            /// </summary>
            public string Title { get; set; }
            public string Desc { get; set; }
            /// <summary>
            /// Holds one of the literal states "待检测", "检测中", "正常" or "异常"; repair selects items by
            /// comparing against "异常".
            /// </summary>
            public string Status { get; set; }
        }

        /// <summary>
        /// Shared by the UI thread and the worker thread; each ListViewItem's Tag points at the
        /// same object, which is how a status update finds its row.
        /// </summary>
        private List<NetCheckItem> _netCheckList = new List<NetCheckItem>();
        // 三列原生表头
        private ColumnHeader colTitle;
        private ColumnHeader colDesc;
        private ColumnHeader colStatus;
        private Button btnRepair;
        private LinkLabel linkLabelFooter;

        public APP()
        {
            try
            {
                InitializeComponent();

                // Created after InitializeComponent but before InitNetCheckList, so the list is
                // already filled when any button can start a run.
                bgWorkerNetCheck = new BackgroundWorker();
                bgWorkerNetCheck.WorkerSupportsCancellation = true;
                bgWorkerNetCheck.WorkerReportsProgress = true;
                bgWorkerNetCheck.DoWork += BgWorkerNetCheck_DoWork;
                bgWorkerNetCheck.ProgressChanged += BgWorkerNetCheck_ProgressChanged;
                bgWorkerNetCheck.RunWorkerCompleted += BgWorkerNetCheck_RunWorkerCompleted;
                InitNetCheckList();

                // Runs last and blocks on a network request, so the window is built before the
                // license reply can close the application.
                cyber_增加浏览器控制();
            }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show("系统错误" + ex.Message + ex.StackTrace + ex.InnerException); }
        }
        /// <summary>
        /// Reports this machine's first physical MAC and a serial number to a license endpoint,
        /// then decides from the exact response body whether to show the expiry dialog and exit.
        /// </summary>
        public void cyber_增加浏览器控制()
        {
            string _apibase = "http://license.example/o2o/cpdw_api/cwp_lic_center.cwas?u=1";

            string str_mac = NorleLio.NET.CleanToolWin.NorlelioPHP.MacHelper.GetFirstPhysicalMac();

            string str_sn = NorleLio.NET.CleanToolWin.NorlelioPHP.CyberinLicHelper.Get();

            // The MAC and serial are concatenated without URL encoding, so any reserved characters
            // in them pass into the query string unchanged.
            string _apibase_params = "&software=" + "东方NorleLioNetRepairWin" + "&client_mac=" + str_mac + "&client_sn=" + str_sn;


            _apibase += _apibase_params;

            // With 0, only an exact "wlzc_close" reply closes the program; an empty or any other
            // reply lets it run. Any nonzero value means every reply except "wlzc_open" closes it.
            int flag_version = 0; // 默认允许，可改为1触发校验

            // 执行激活API请求，处理返回值
            string activapi_html;
            // Synchronous GET on the constructor's thread; the form does not finish constructing
            // until this returns.
            activapi_html = NorleLio.NET.CleanToolWin.NorlelioPHP.SimpleHttp.OpenReadWithHttpsByInnerAgent(
            _apibase, "", "UTF-8", "GET");
            if (flag_version != 0)
            {
                if (activapi_html != "wlzc_open")
                {
                    // 显示使用期限结束对话框
                    NorleLio.NET.CleanToolWin.NorlelioPHP.Cyber_Dialog.frm_expire fe = new NorleLio.NET.CleanToolWin.NorlelioPHP.Cyber_Dialog.frm_expire(str_sn);

                    // Both dialog results lead to Application.Exit, so the dialog only informs the
                    // user and cannot keep the program running.
                    if (fe.ShowDialog() == DialogResult.OK)
                    {
                        Application.Exit();
                        return;
                    }
                    else
                    {
                        Application.Exit();
                        return;
                    }
                }
            }
            else if (activapi_html == "wlzc_close")
            {
                // 显示使用期限结束对话框
                NorleLio.NET.CleanToolWin.NorlelioPHP.Cyber_Dialog.frm_expire fe = new NorleLio.NET.CleanToolWin.NorlelioPHP.Cyber_Dialog.frm_expire(str_sn);

                // As above, either button leads to Application.Exit; the extra call after the
                // if/else asks for an exit again.
                if (fe.ShowDialog() == DialogResult.OK)
                {
                    Application.Exit();
                }
                else
                {
                    Application.Exit();
                }
                Application.Exit();
            }

        }

        /// <summary>
        /// Disposes the container only when called from Dispose(); the controls added to Controls
        /// are released by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region 重绘UI界面代码
        /// <summary>
        /// Builds every control by hand. The footer link ranges registered here (start 0, length 7
        /// and start 22, length 8) must match the checks in linkLabelFooter_LinkClicked, or clicks
        /// do nothing.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewNet = new System.Windows.Forms.ListView();
            this.SuspendLayout();

            // 配置三列原生表头
            this.colTitle = new System.Windows.Forms.ColumnHeader();
            this.colTitle.Text = "类型";
            this.colTitle.Width = 130;

            this.colDesc = new System.Windows.Forms.ColumnHeader();
            this.colDesc.Text = "描述";
            this.colDesc.Width = 360;

            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colStatus.Text = "状态";
            this.colStatus.Width = 100;
            // 加入表头绑定
            this.listViewNet.Columns.AddRange(new ColumnHeader[] {
                    this.colTitle, this.colDesc, this.colStatus });

            // ListView配置：整行选中、无网格、隐藏表头、复选框
            this.listViewNet.FullRowSelect = true;
            this.listViewNet.GridLines = false;
            this.listViewNet.HeaderStyle = ColumnHeaderStyle.None;
            this.listViewNet.CheckBoxes = true;

            this.listViewNet.Location = new System.Drawing.Point(24, 80);
            this.listViewNet.Name = "listViewNet";
            this.listViewNet.Size = new System.Drawing.Size(840, 360);
            this.listViewNet.View = System.Windows.Forms.View.Details;
            this.listViewNet.TabIndex = 0;

            this.btnStartCheck = new Button();
            this.btnStartCheck.Location = new System.Drawing.Point(620, 24);
            this.btnStartCheck.Name = "btnStartCheck";
            this.btnStartCheck.Size = new System.Drawing.Size(140, 40);
            this.btnStartCheck.Text = "全面诊断";
            this.btnStartCheck.UseVisualStyleBackColor = true;
            this.btnStartCheck.Click += new EventHandler(btnStartCheck_Click);

            this.btnCancelCheck = new Button();
            this.btnCancelCheck.Location = new System.Drawing.Point(470, 24);
            this.btnCancelCheck.Name = "btnCancelCheck";
            this.btnCancelCheck.Size = new System.Drawing.Size(120, 40);
            this.btnCancelCheck.Text = "取消";
            this.btnCancelCheck.UseVisualStyleBackColor = true;
            this.btnCancelCheck.Click += new EventHandler(btnCancelCheck_Click);

            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.progressBar1.Location = new System.Drawing.Point(24, 460);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(580, 24);
            this.progressBar1.TabIndex = 1;

            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(620, 464);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(80, 17);
            this.lblStatus.Text = "就绪";

            // 修复按钮
            this.btnRepair = new Button();
            this.btnRepair.Location = new System.Drawing.Point(320, 24);
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.Size = new System.Drawing.Size(120, 40);
            this.btnRepair.Text = "一键修复";
            this.btnRepair.UseVisualStyleBackColor = true;
            this.btnRepair.Click += new EventHandler(btnRepair_Click);

            // 页脚为可点击蓝色链接
            this.linkLabelFooter = new System.Windows.Forms.LinkLabel();
            this.linkLabelFooter.Location = new System.Drawing.Point(24, 490);
            this.linkLabelFooter.Name = "linkLabelFooter";
            this.linkLabelFooter.Size = new System.Drawing.Size(740, 20);
            this.linkLabelFooter.TabIndex = 2;
            this.linkLabelFooter.Text = "本软件已开源获取源码        如果你觉得软件好，点击这里捐赠";
            // 绑定点击事件
            this.linkLabelFooter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFooter_LinkClicked);
            // 标记可点击蓝色文字范围（两个链接：开源0-7、捐赠22-8）
            this.linkLabelFooter.Links.Add(0, 7, "opensource");
            this.linkLabelFooter.Links.Add(22, 8, "donate");

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listViewNet);
            this.Controls.Add(this.btnStartCheck);
            this.Controls.Add(this.btnCancelCheck);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnRepair);
            this.Controls.Add(this.linkLabelFooter);
            this.ClientSize = new System.Drawing.Size(900, 520);
            this.Text = "星河网络修复-青木工作室-NorleLio-20225578-PPUH-O874-0C46OON20NON";
            this.Name = "APP";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
            ShowIcon = false;    // 不显示图标，没有小图标

            // 窗体背景色设为淡蓝色
            this.BackColor = Color.FromArgb(229, 241, 251);

        }
        #endregion

        #region 网络修复功能代码
        // 初始化网络检测列表
        private void InitNetCheckList()
        {
            // Rebuilding from scratch creates new NetCheckItem objects, so Tags from an earlier
            // run no longer match and every row returns to "待检测".
            _netCheckList.Clear();
            _netCheckList.Add(new NetCheckItem { Title = "网络硬件配置",Desc="检查网线是否插好，网卡电源及驱动是否正常工作等。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "网络连接配置",Desc="检查网卡相关设置是否正确，IP地址是否配置正确。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "DHCP服务",Desc="检查DHCP服务是否正常工作。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "DNS服务" ,Desc="如果您能上QQ，但打不开网页，往往是DNS服务出现问题。",Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "HOSTS" ,Desc="如果有些网页无法打开，往往是HOSTS出现问题。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "浏览器配置" ,Desc="检查浏览器代理、Flash插件等配置问题。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "LSP协议" ,Desc="检查LSP是否正确，避免LSP协议被劫持。" ,Status="待检测"});
            _netCheckList.Add(new NetCheckItem { Title = "电脑能否上网" ,Desc="检查您的电脑是否可以访问网页，网络是否连通。" ,Status="待检测"});

            // BeginUpdate/EndUpdate suppress repaints while eight rows are added.
            listViewNet.BeginUpdate();
            listViewNet.Items.Clear();

            foreach (var item in _netCheckList)
            {
                ListViewItem lvItem = new ListViewItem(item.Title);
                lvItem.SubItems.Add(item.Desc);
                lvItem.SubItems.Add(item.Status);
                // UpdateItemStatus finds a row by reference equality against this Tag, not by
                // title.
                lvItem.Tag = item; // 缓存原始数据，方便状态匹配
                listViewNet.Items.Add(lvItem);
            }
            listViewNet.EndUpdate();
        }

        // 启动网络检测
        private void btnStartCheck_Click(object sender, EventArgs e)
        {
            // Ignores clicks during a run; RunWorkerAsync would throw if called while the worker
            // is busy.
            if (bgWorkerNetCheck.IsBusy)
                return;

            // 重置检测项状态
            foreach (var item in _netCheckList)
                item.Status = "待检测";

            // Replaces the list objects entirely, which also resets statuses, checkboxes and
            // colors before the worker starts.
            InitNetCheckList();
            progressBar1.Value = 0;
            lblStatus.Text = "开始网络诊断...";
            bgWorkerNetCheck.RunWorkerAsync();
        }

        // 具体检测逻辑（后台线程执行）
        private void BgWorkerNetCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Read once; the list must not be changed while the worker runs, because DoWork
            // indexes into it by position.
            int totalCount = _netCheckList.Count;

            for (int i = 0; i < totalCount; i++)
            {
                // Cancellation is polled before and after each check; a check already running (for
                // example a one-second ping) is not interrupted.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                NetCheckItem item = _netCheckList[i];
                // Blocks until the UI thread has applied the change, because UpdateItemStatus uses
                // Invoke.
                UpdateItemStatus(item, "检测中");

                bool result = RunSingleCheck(item.Title);

                // 检查是否取消
                if (worker.CancellationPending)
                {
                    // A cancelled item keeps the blue "检测中" status and is marked neither normal
                    // nor abnormal, so repair will skip it.
                    e.Cancel = true;
                    return;
                }

                if (result)
                    UpdateItemStatus(item, "正常");
                else
                    UpdateItemStatus(item, "异常");

                // Percentage of items done, truncated: with 8 items, after the third (i = 2) it is
                // 3 / 8 × 100 = 37.5, reported as 37; after the last it is 100.
                int percent = (int)((i + 1) / (double)totalCount * 100);
                worker.ReportProgress(percent);
            }
        }

        // 单项检测路由
        private bool RunSingleCheck(string checkName)
        {
            // Maps a displayed title to its check; the strings here must equal the titles in
            // InitNetCheckList.
            switch (checkName)
            {
                case "网络硬件配置":
                    return CheckNetworkHardware();
                case "网络连接配置":
                    return CheckIpConfig();
                case "DHCP服务":
                    return CheckDhcpService();
                case "DNS服务":
                    return CheckDns();
                case "HOSTS":
                    return CheckHostsFile();
                case "浏览器配置":
                    return CheckBrowserProxy();
                case "LSP协议":
                    return CheckLsp();
                case "电脑能否上网":
                    return CheckInternetConnect();
                // An unknown title counts as passed, so a misspelled title shows "正常" rather than
                // an error.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Sets the item's status and updates its row: blue and unchecked while running, green and
        /// checked when normal, red and unchecked when abnormal. Other status strings change only
        /// the text.
        /// </summary>
        private void UpdateItemStatus(NetCheckItem item, string newStatus)
        {
            // From the worker thread the whole update, including the write to item.Status, runs on
            // the UI thread through a synchronous Invoke.
            if (listViewNet.InvokeRequired)
            {
                listViewNet.Invoke(new Action(() =>
                {
                    item.Status = newStatus;
                    foreach (ListViewItem lvItem in listViewNet.Items)
                    {
                        // Stops at the first row whose Tag is this exact object; if none matches
                        // (the list was rebuilt), the status field still changes but no row does.
                        if (lvItem.Tag is NetCheckItem tagItem && tagItem == item)
                        {
                            lvItem.SubItems[2].Text = newStatus;

                            if (newStatus == "检测中")
                            {
                                lvItem.SubItems[2].ForeColor = Color.Blue;
                                lvItem.Checked = false; // 取消勾选
                            }
                            else if (newStatus == "正常")
                            {
                                lvItem.SubItems[2].ForeColor = Color.Green;
                                lvItem.Checked = true; // 勾选
                            }
                            else if (newStatus == "异常")
                            {
                                lvItem.SubItems[2].ForeColor = Color.Red;
                                lvItem.Checked = false; // 取消勾选
                            }
                            break;
                        }
                    }
                }));
            }
            else
            {
                item.Status = newStatus;
                foreach (ListViewItem lvItem in listViewNet.Items)
                {
                    if (lvItem.Tag is NetCheckItem tagItem && tagItem == item)
                    {
                        lvItem.SubItems[2].Text = newStatus;
                        if (newStatus == "检测中")
                        {
                            lvItem.SubItems[2].ForeColor = Color.Blue;
                            lvItem.Checked = false;
                        }
                        else if (newStatus == "正常")
                        {
                            lvItem.SubItems[2].ForeColor = Color.Green;
                            lvItem.Checked = true;
                        }
                        else if (newStatus == "异常")
                        {
                            lvItem.SubItems[2].ForeColor = Color.Red;
                            lvItem.Checked = false;
                        }
                        break;
                    }
                }
            }
        }

        // 进度条更新
        private void BgWorkerNetCheck_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread; values come from DoWork and stay within 0–100, the bar's
            // default range.
            progressBar1.Value = e.ProgressPercentage;
        }

        // 检测完成回调
        private void BgWorkerNetCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checked before Error because a cancelled run sets e.Cancel and returns normally from
            // DoWork.
            if (e.Cancelled)
            {
                lblStatus.Text = "诊断已手动取消";
                return;
            }
            if (e.Error != null)
            {
                lblStatus.Text = "诊断出错：" + e.Error.Message;
                return;
            }
            lblStatus.Text = "全部诊断完成，请查看结果";
        }

        // 取消诊断
        private void btnCancelCheck_Click(object sender, EventArgs e)
        {
            // Only requests cancellation; the label changes to "已手动取消" later, once
            // RunWorkerCompleted sees e.Cancelled.
            if (bgWorkerNetCheck.IsBusy)
            {
                bgWorkerNetCheck.CancelAsync();
                lblStatus.Text = "正在终止诊断...";
            }
        }

        #region 8项网络检测原生实现方法
        private bool CheckNetworkHardware()
        {
            return NorleLio_nettoolsunit.CheckNetworkHardware();
        }

        private bool CheckIpConfig()
        {
            return NorleLio_nettoolsunit.CheckIpConfig();

        }
        private bool CheckDhcpService()
        {
            return NorleLio_nettoolsunit.CheckDhcpService();

        }

        /// <summary>
        /// Passes when a fixed public hostname resolves; any resolution exception counts as
        /// failure.
        /// </summary>
        private bool CheckDns()
        {
            try
            {
                IPHostEntry host = Dns.GetHostEntry("www.baidu.com");
                return host != null;
            }
            catch
            {
                return false;
            }
        }

        private bool CheckHostsFile()
        {
            return NorleLio_nettoolsunit.CheckHostsFile();


        }

        private bool CheckBrowserProxy()
        {
            return NorleLio_nettoolsunit.CheckBrowserProxy();

        }

        private bool CheckLsp()
        {
            return NorleLio_nettoolsunit.CheckLsp();

        }

        /// <summary>
        /// Passes only when one ping to a fixed host succeeds within 1000 ms; a DNS failure or
        /// other exception from Send returns false.
        /// </summary>
        private bool CheckInternetConnect()
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send("www.baidu.com", 1000);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #endregion

        // 一键修复
        private void btnRepair_Click(object sender, EventArgs e)
        {
            // 1. 权限校验：非管理员提示并阻断
            if (!IsAdmin())
            {
                // Repair commands need elevation, so without the Administrator role nothing runs
                // and no items are read.
                MessageBox.Show(
                    "当前不是管理员身份，修复命令执行会失败！\r\n请右键程序 → 以管理员身份运行",
                    "权限不足",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return; // 终止执行
            }

            // 2. 筛选异常项
            var errorItems = new List<string>();
            // Uses statuses from the most recent diagnosis; before any run every item is "待检测", so
            // the no-repair message is shown.
            foreach (var item in _netCheckList)
            {
                if (item.Status == "异常")
                {

                    errorItems.Add(item.Title);
                }
            }
            // 无异常直接提示退出
            if (errorItems.Count == 0)
            {
                MessageBox.Show("全部项目检测正常，无需执行修复！", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The same list is shown in the confirmation dialog and the completion dialog,
            // including items with no repair case below.
            string errorText = string.Join("\r\n", errorItems);
            DialogResult result = MessageBox.Show(
                $"仅修复检测异常项目：\r\n{errorText}\r\n\r\n部分修复完成后建议重启电脑，是否继续？",
                "星河网络修复",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result != DialogResult.Yes)
                return;

            // 3. 精准按项目执行
            foreach (string itemName in errorItems)
            {
                // "网络硬件配置" and "电脑能否上网" have no case, so they appear in the dialogs but trigger no
                // repair; the repairs run one after another on the UI thread.
                switch (itemName)
                {
                    case "网络连接配置":
                        NorleLio_nettoolsunit.RepairIpConfig();
                        NorleLio_nettoolsunit.RepairDhcpRenew();
                        break;
                    case "DHCP服务":
                        NorleLio_nettoolsunit.RepairDhcpService();
                        break;
                    case "DNS服务":
                        NorleLio_nettoolsunit.RepairDnsFlush();
                        break;
                    case "HOSTS":
                        NorleLio_nettoolsunit.RepairHostsFile();
                        break;
                    case "浏览器配置":
                        NorleLio_nettoolsunit.RepairBrowserProxy();
                        break;
                    case "LSP协议":
                        NorleLio_nettoolsunit.RepairLsp();
                        break;
                }
            }

            // Statuses are not cleared after repair, so a second click repeats the same repairs
            // until a new diagnosis runs.
            MessageBox.Show(
                "异常项修复指令执行完毕！\r\n本次修复：\r\n" + errorText + "\r\n建议重新点击【全面诊断】复测网络状态",
                "完成",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        // 判断当前程序是否以管理员权限运行
        public static bool IsAdmin()
        {
            // Checks the token the process currently runs with; under UAC an unelevated
            // administrator is not in the Administrator role here.
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(current);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        // 页脚链接点击事件
        private void linkLabelFooter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string openSource = "https://repo.example/NorleLio_NET_NetRepairWin";
            string donateUrl = "http://app.example/app.php/appshow/BRW1?1=1";
            string str_mac = NorleLio.NET.CleanToolWin.NorlelioPHP.MacHelper.GetFirstPhysicalMac();
            string str_sn = NorleLio.NET.CleanToolWin.NorlelioPHP.CyberinLicHelper.Get();
            // The donate address gets the same MAC and serial parameters as the license request,
            // built on every click even when the open-source link is the one clicked.
            string _apibase_params = "&software=" + "东方NorleLioNetRepairWin" + "&client_mac=" + str_mac + "&client_sn=" + str_sn;
            donateUrl += _apibase_params;

            // 根据点击的链接范围区分不同事件
            int linkStart = e.Link.Start;
            int length = e.Link.Length;

            // Identifies which link was clicked by its start and length rather than by the
            // LinkData stored with it.
            if (linkStart == 0 && length == 7)
            {
                // 开源主页
                Process.Start(openSource);
            }
            else if (linkStart == 22 && length == 8)
            {
                // 捐赠赞助
                Process.Start(donateUrl);
            }
        }

    }

}
