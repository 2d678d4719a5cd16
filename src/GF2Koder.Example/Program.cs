using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GF2Koder;

namespace GF2Koder.Example
{
    /// <summary>
    /// The library's example: a loading form stays up on its own thread while this thread works,
    /// then it is closed and the program exits.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form loading = new Form { Text = "GF2Koder", Size = new Size(240, 100), StartPosition = FormStartPosition.CenterScreen };
            loading.Controls.Add(new Label { Text = "正在加载...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            SplashScreenManager splash = new SplashScreenManager(loading);
            splash.ShowLoading();
            Console.WriteLine("loading form shown");
            Thread.Sleep(2000);
            splash.CloseWaitForm();
            Console.WriteLine("loading form closed");
        }
    }
}
