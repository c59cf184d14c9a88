/*
 * Enables visual styles, selects GDI text rendering and runs the APP form on an STA thread until
 * it closes.
 */
using System;
using System.Windows.Forms;

namespace NorleLio.NET.NetRepairWin.CyberPHP_Dynamic
{
    static class Program
    {
        // 程序入口
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new APP());
        }
    }
}
