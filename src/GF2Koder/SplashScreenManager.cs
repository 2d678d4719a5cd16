/*
 * Shows a caller-supplied form as a modal wait dialog on a thread-pool thread and closes it later
 * from another thread. ShowLoading starts ShowWaitForm through the delegate's asynchronous
 * BeginInvoke. It then spins until the form's window handle exists, because Invoke needs that
 * handle, and uses Invoke to bring the form to the front on its own thread. CloseWaitForm marshals
 * Close the same way; if Invoke throws, it retries up to 19 more times.
 */
using System;
using System.Windows.Forms;

namespace GF2Koder
{
    public class SplashScreenManager
    {
        Form LoadingForm;

        public SplashScreenManager(Form LoadingForm)
        {
            this.LoadingForm = LoadingForm;
        }

        private void ShowWaitForm()
        {
            LoadingForm.BringToFront();
            LoadingForm.Activate();
            LoadingForm.ShowDialog();
        }

        public void ShowLoading()
        {
            MethodInvoker action = ShowWaitForm;
            action.BeginInvoke(null,null);
            while (!LoadingForm.IsHandleCreated) ;
            LoadingForm.Invoke((MethodInvoker)delegate {
                LoadingForm.BringToFront();
                LoadingForm.Activate();
            });
            
        }

        public void CloseWaitForm()
        {
            int errorTime = 0;
            try
            {
                LoadingForm.Invoke(new MethodInvoker(LoadingForm.Close));
            }
            catch (Exception)
            {
                var closed = false;
                errorTime++;
                while (closed == false && errorTime < 20)
                {
                    try
                    {
                        closed = true;
                        LoadingForm.Invoke(new MethodInvoker(LoadingForm.Close));
                    }
                    catch (Exception)
                    {
                        closed = false;
                        errorTime++;
                    }
                }
            }
        }
    }
}
