/*
 * Derives a 16-hex-character client serial from the MD5 hash of the machine name and the first
 * physical MAC, joined by a bar.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NorleLio.NET.CleanToolWin.NorlelioPHP
{
    public static class CyberinLicHelper
    {
        // 本机客户端序列号：由机器名和首块物理网卡MAC算出，同一台电脑每次相同，仅作标识
        public static string Get()
        {
            string source = Environment.MachineName + "|" + MacHelper.GetFirstPhysicalMac();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                // Keeps hash bytes 0 to 7; BitConverter writes them as hyphenated uppercase pairs,
                // and dropping the hyphens leaves 16 characters.
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }
    }
}
