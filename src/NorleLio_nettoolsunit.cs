/*
 * Each Check method reads adapters, the hosts file, the current user's Internet Settings key, or
 * the output of sc or netsh, and returns true when that item looks normal. Each Repair method
 * rewrites the same file or registry value, or runs a system command. No mutable state is shared.
 * RunCommand turns a command that cannot start into empty output, so a check that parses that
 * output reports it as a fault.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace NorleLio.NET.NetRepairWin.CyberPHP_Dynamic
{
    /// <summary>
    /// The Windows side of the checks and repairs that APP runs.
    /// </summary>
    public static class NorleLio_nettoolsunit
    {
        /// <summary>
        /// The variable is kept unexpanded and expanded at each use, so a SystemRoot changed while
        /// the process runs is picked up.
        /// </summary>
        private const string EtcDir = @"%SystemRoot%\System32\drivers\etc";
        private const string HostsPath = EtcDir + @"\hosts";
        private const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        // 默认HOSTS内容：只有注释和localhost
        private static readonly string[] DefaultHosts =
        {
            "# HOSTS 文件：把主机名映射到IP地址，每行一条，# 开头为注释。",
            "# 默认只含 localhost。",
            "127.0.0.1       localhost",
            "::1             localhost"
        };

        #region 检测
        // 至少有一块已启用的有线或无线网卡
        public static bool CheckNetworkHardware()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                     nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
                    nic.OperationalStatus == OperationalStatus.Up)
                    return true;
            }
            return false;
        }

        // 已启用的非回环网卡有可用IPv4地址（非0.0.0.0、非169.254.x.x）
        public static bool CheckIpConfig()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    byte[] b = addr.Address.GetAddressBytes();
                    if (addr.Address.Equals(IPAddress.Any) || (b[0] == 169 && b[1] == 254))
                        continue;
                    return true;
                }
            }
            return false;
        }

        // DHCP Client 服务在运行（sc query 的 STATE 行为 RUNNING）
        public static bool CheckDhcpService()
        {
            // Returns true only if a line of sc output starts with STATE and contains RUNNING;
            // empty output gives false.
            foreach (string line in RunCommand("sc", "query Dhcp").Split('\n'))
            {
                if (line.Trim().StartsWith("STATE") && line.Contains("RUNNING"))
                    return true;
            }
            return false;
        }

        // HOSTS 文件存在，且除 localhost 外没有别的条目
        public static bool CheckHostsFile()
        {
            string path = Environment.ExpandEnvironmentVariables(HostsPath);
            if (!File.Exists(path))
                return false;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                    line = line.Substring(0, hash);
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                IPAddress ip;
                if (parts.Length < 2 || !IPAddress.TryParse(parts[0], out ip) || !IPAddress.IsLoopback(ip))
                    return false;
                for (int i = 1; i < parts.Length; i++)
                {
                    if (!string.Equals(parts[i], "localhost", StringComparison.OrdinalIgnoreCase))
                        return false;
                }
            }
            // A file that is empty or holds only comments and blank lines counts as normal.
            return true;
        }

        // 浏览器（IE）代理未开启：ProxyEnable 不为 1
        public static bool CheckBrowserProxy()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InternetSettingsKey))
            {
                // A missing key or a missing value both count as proxy off; only a value equal to
                // 1 fails.
                object value = key == null ? null : key.GetValue("ProxyEnable");
                return value == null || Convert.ToInt32(value) != 1;
            }
        }

        // Winsock 目录至少有一个提供程序DLL，且全部位于 System32；别处的DLL是劫持的LSP
        public static bool CheckLsp()
        {
            string system32 = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32");
            int count = 0;
            foreach (string line in RunCommand("netsh", "winsock show catalog").Split('\n'))
            {
                // Captures the .dll path after the first colon, as in "Provider Path:
                // %SystemRoot%\system32\mswsock.dll".
                Match m = Regex.Match(line, @"^[^:]*:\s*(.+\.dll)\s*$", RegexOptions.IgnoreCase);
                if (!m.Success)
                    continue;
                // Variables are expanded and forward slashes are turned into backslashes, so
                // either spelling can equal the System32 path.
                string dll = Environment.ExpandEnvironmentVariables(m.Groups[1].Value).Replace('/', '\\');
                // A path with no backslash gives Max(-1, 0) = 0, so the directory is empty and
                // cannot match System32.
                string dir = dll.Substring(0, Math.Max(dll.LastIndexOf('\\'), 0));
                if (!string.Equals(dir, system32.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase))
                    return false;
                count++;
            }
            // No DLL line at all, including empty output from a failed netsh, is treated as a
            // fault.
            return count > 0;
        }
        #endregion

        #region 修复
        public static void RepairIpConfig()
        {
            RunCommand("netsh", "int ip reset");
        }

        public static void RepairDhcpRenew()
        {
            RunCommand("ipconfig", "/renew");
        }

        public static void RepairDhcpService()
        {
            // The service is set to start automatically before it is started; the output of both
            // commands is ignored.
            RunCommand("sc", "config Dhcp start= auto");
            RunCommand("sc", "start Dhcp");
        }

        public static void RepairDnsFlush()
        {
            RunCommand("ipconfig", "/flushdns");
        }

        // HOSTS 恢复默认（不存在则新建）
        public static void RepairHostsFile()
        {
            string path = Environment.ExpandEnvironmentVariables(HostsPath);
            Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(EtcDir));
            // This overwrites any existing contents, and the CreateDirectory call above lets it
            // rebuild a deleted etc folder too.
            File.WriteAllLines(path, DefaultHosts);
        }

        public static void RepairBrowserProxy()
        {
            // CreateSubKey opens or creates the key; a DWORD 0 is what CheckBrowserProxy reads as
            // off.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
        }

        public static void RepairLsp()
        {
            RunCommand("netsh", "winsock reset");
        }
        #endregion

        // 无窗口执行命令，等待结束并返回输出；命令无法启动时返回空串
        private static string RunCommand(string fileName, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            try
            {
                // Output is read to the end before WaitForExit, so a process with a full output
                // pipe is not left waiting for a reader.
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return output;
                }
            }
            catch (Exception)
            {
                // Any start failure, such as a command not found, returns an empty string instead
                // of an exception.
                return "";
            }
        }
    }
}
