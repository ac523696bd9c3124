/*
 * Starts the platform. It enables visual styles and requires a valid licence, either stored or
 * newly entered, before anything else. It then runs the main window while update checks run in the
 * background. The update helper lives for the whole message loop and is disposed when the main
 * window closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selnevio.SystemAuthorization.Client;

namespace Platform
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Exits without showing any window when the stored licence check fails and the user
            // then supplies no accepted code; ChangeAuthCode is only asked when InitClient fails.
            if (!ClientInfoMgr.InitClient() && !ClientInfoMgr.ChangeAuthCode())
            {
                return;
            }
            // Reads a count from an argument such as "updatingcount=3", giving 3; with no such
            // argument or a non-number, TryParse leaves the count at 0.
            int.TryParse(args.FirstOrDefault(t => t.StartsWith("updatingcount="))?.Substring("updatingcount=".Length), out int updatingCount);
            using (var updateHelper = new UpdateHelper())
            {
                var form = new FrmMain();
                // Checks begin only after the window is shown and run off the UI thread: first a
                // one-off check with the count, then the recurring background check.
                form.Shown += (s, e) => Task.Factory.StartNew(() =>
                {
                    updateHelper.FistCheck(updatingCount, true);
                    updateHelper.BackGroundCheck();
                });
                Application.Run(form);
            }
        }
    }
}
