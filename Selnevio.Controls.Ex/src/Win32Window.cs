/*
 * Finds a suitable open WinForms window and uses it as the UI-thread target for invoking delegates
 * and as the owner of message boxes. TryGetOneWindow sorts Application.OpenForms into ranked
 * slots. When the caller is on another thread, the invoke helpers and ShowDialog marshal through
 * the chosen window with BeginInvoke, poll until the call completes and collect the result with
 * EndInvoke. Otherwise they call directly.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace Selnevio.Controls.Ex
{
    /// <summary>
    /// 代表任意Win32窗口的包装类型，提供与Win32窗口相关的便捷方法。
    /// </summary>
    public class Win32Window
    {
        /// <summary>
        /// 尝试获取栈顶窗口。先获取标题栏模态窗口，再获取主窗体。
        /// </summary>
        /// <returns>栈顶窗口的Win32窗口对象。</returns>
        public static IWin32Window TryGetOneWindow()
        {
            IWin32Window modalWindow = null;
            IWin32Window mainWindow = null;
            IWin32Window topForm = null;
            IWin32Window visibleForm = null;
            IWin32Window minimizedForm = null;
            IWin32Window firstForm = null;

            // Walks the collection from its last entry back, so later entries claim each slot
            // before earlier ones; each form fills at most one empty slot.
            for (int i = Application.OpenForms.Count - 1; i > -1; i--)
            {
                var form = Application.OpenForms[i];
                if (form.Visible && form.WindowState != FormWindowState.Minimized)
                {
                    // For a shown, non-minimized form the else-if chain tries the slots in order,
                    // so a TopMost form that arrives after modalWindow is filled can still become
                    // mainWindow.
                    if (form.TopMost && modalWindow == null)
                    { modalWindow = form; }
                    else if (!form.IsMdiChild && mainWindow == null)
                    { mainWindow = form; }
                    else if (!form.IsMdiContainer && topForm == null)
                    { topForm = form; }
                    else if (firstForm == null)
                    { firstForm = form; }
                }
                else if (form.Visible && visibleForm == null)
                {
                    visibleForm = form;
                }
                else if (minimizedForm == null)
                {
                    minimizedForm = form;
                }
            }

            // Earlier slots win; with no open forms every slot is null, so null is returned.
            return modalWindow ?? mainWindow ?? topForm ?? firstForm ?? visibleForm ?? minimizedForm;
        }

        /// <summary>
        /// 使用栈顶窗口调用一个方法。
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="method">方法委托。</param>
        /// <param name="args">方法参数。</param>
        /// <returns>方法执行的结果。</returns>
        public static TResult TryInvokeThroughMainForm<TResult>(Delegate method, object[] args = null)
        {
            var window = TryGetOneWindow() as ISynchronizeInvoke;
            object returnValue = null;
            // A null window (no forms) or a call already on the UI thread falls through to running
            // the delegate on the current thread.
            if (window != null && window.InvokeRequired)
            {
                var handle = window.BeginInvoke(method, args);
                // Blocks the calling thread, checking every 50 ms, until the UI thread has run the
                // delegate.
                while (!handle.IsCompleted) { Thread.Sleep(50); }    // 等待完成
                returnValue = window.EndInvoke(handle);
            }
            else
            {
                returnValue = method.DynamicInvoke(args);
            }
            // A null result, such as from a void delegate, becomes default(TResult); otherwise the
            // cast throws if the type does not match.
            return returnValue == null ? default(TResult) : (TResult)returnValue;
        }

        /// <summary>
        /// 使用栈顶窗口调用一个不带返回值的方法。
        /// </summary>
        /// <param name="action">方法委托。</param>
        public static void TryInvokeThroughMainForm(Action<IWin32Window> action)
        {
            var win = TryGetOneWindow();
            var window = win as ISynchronizeInvoke;
            if (window != null && window.InvokeRequired)
            {
                var handle = window.BeginInvoke(action, new object[] { win });
                while (!handle.IsCompleted) { Thread.Sleep(50); }    // 等待完成
                window.EndInvoke(handle);
            }
            else
            { action.Invoke(win); }
        }

        /// <summary>
        /// 显示一个以栈顶窗口为Owner的模态框。
        /// </summary>
        /// <param name="text">模态框正文。</param>
        /// <param name="caption">模态框标题。</param>
        /// <param name="buttons">模态框按钮。</param>
        /// <param name="icon">模态框图标。</param>
        /// <param name="defaultButton">默认按钮。</param>
        /// <returns>对话框执行的结果。</returns>
        public static DialogResult ShowDialog(string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            var win = TryGetOneWindow();
            var window = win as ISynchronizeInvoke;
            if (window != null && window.InvokeRequired)
            {
                // The method-group conversion picks the MessageBox.Show overload that takes an
                // owner, so the box is parented to the found window on that window's thread.
                Func<IWin32Window, string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult> func = MessageBox.Show;
                var handle = window.BeginInvoke(func, new object[] { win, text, caption, buttons, icon, defaultButton });
                while (!handle.IsCompleted) { Thread.Sleep(50); }    // 等待完成
                return (DialogResult)window.EndInvoke(handle);
            }
            else
            { return MessageBox.Show(win, text, caption, buttons, icon, defaultButton); }
        }
    }
}
