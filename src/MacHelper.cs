/*
 * Walks the adapters in the order the system lists them and returns the hex MAC of the first
 * Ethernet or Wi-Fi adapter that reports one.
 */
using System.Net.NetworkInformation;

namespace NorleLio.NET.CleanToolWin.NorlelioPHP
{
    public static class MacHelper
    {
        // 取第一块物理网卡（有线或无线）的MAC地址，没有则返回空串
        public static string GetFirstPhysicalMac()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                    continue;
                string mac = nic.GetPhysicalAddress().ToString();
                // An adapter with an empty address is skipped, so the empty string comes back only
                // when no adapter qualifies.
                if (mac.Length > 0)
                    return mac;
            }
            return "";
        }
    }
}
