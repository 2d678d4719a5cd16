/*
 * Checks that SplashScreenManager shows the given form without blocking the caller, and that
 * CloseWaitForm then closes it.
 */
using System.Threading;
using System.Windows.Forms;
using GF2Koder;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class SplashScreenManagerTests
    {
        [Fact]
        public void LoadingFormShowsWhileTheCallerGoesOnThenCloses()
        {
            Form form = new Form();
            bool closed = false;
            form.FormClosed += (s, e) => closed = true;
            SplashScreenManager splash = new SplashScreenManager(form);
            splash.ShowLoading();
            // The form is already visible once ShowLoading returns.
            Assert.True(form.Visible);
            splash.CloseWaitForm();
            // The modal loop ends the form soon after Close runs on its thread.
            for (int i = 0; i < 100 && !closed; i++)
                Thread.Sleep(50);
            Assert.True(closed);
        }
    }
}
