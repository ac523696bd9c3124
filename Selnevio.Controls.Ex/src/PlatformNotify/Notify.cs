/*
 * Bottom-right pop-up notice. DefaultNotifyForm is a fixed tool window with a message and three
 * buttons. Notify creates one lazily, fills it on the UI thread and relays which button was
 * pressed through its public event, since the form's own event is internal. Dispose drops and
 * disposes the form on its own thread, and a later Show builds a fresh one. FlashIcon works on its
 * own and blinks any tray icon from a worker thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selnevio.Controls.Ex;

namespace Selnevio.Controls.PlatformNotify
{
    public class DefaultNotifyFormHiddenArgs : EventArgs
    {
        /// <summary>
        /// 点击的按钮：1、2 或 3
        /// </summary>
        public int ButtonClicked { get; }
        public DefaultNotifyFormHiddenArgs(int buttonClicked) { ButtonClicked = buttonClicked; }
    }

    /// <summary>
    /// 默认提示窗：标题、消息与三个按钮，点击按钮后隐藏
    /// </summary>
    public class DefaultNotifyForm : Form
    {
        private readonly Label lblMessage = new Label() { Location = new Point(12, 12), Size = new Size(296, 48) };
        private readonly Button[] buttons = new Button[3];
        /// <summary>
        /// Raised after the form hides itself, carrying the 1-based number of the button pressed;
        /// Notify relays it to its own subscribers.
        /// </summary>
        internal event EventHandler<DefaultNotifyFormHiddenArgs> ButtonHidden;

        public DefaultNotifyForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(320, 100);
            Controls.Add(lblMessage);
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copied inside the loop so each click handler keeps its own number (1, 2 or 3)
                // instead of the shared loop variable's final value.
                int number = i + 1;
                buttons[i] = new Button() { Name = "button" + number, Location = new Point(12 + i * 100, 64), Size = new Size(96, 26) };
                buttons[i].Click += (s, e) =>
                {
                    // The form is hidden, not closed, so it can be shown again with new text.
                    Hide();
                    ButtonHidden?.Invoke(this, new DefaultNotifyFormHiddenArgs(number));
                };
                Controls.Add(buttons[i]);
            }
            var area = Screen.PrimaryScreen.WorkingArea;
            // Puts the form flush with the bottom-right corner of the primary screen's working
            // area, using the size set above.
            Location = new Point(area.Right - Width, area.Bottom - Height);
        }

        public string Message { get => lblMessage.Text; set => lblMessage.Text = value; }
        public string Button1Text { get => buttons[0].Text; set => buttons[0].Text = value; }
        public string Button2Text { get => buttons[1].Text; set => buttons[1].Text = value; }
        public string Button3Text { get => buttons[2].Text; set => buttons[2].Text = value; }
    }

    /// <summary>
    /// 右下角提示
    /// </summary>
    public class Notify : IDisposable
    {
        private readonly Icon icon;
        public string Title { get; set; }
        public string Message { get; set; }
        public ToolTipIcon ToolTipIcon { get; set; }
        public DefaultNotifyForm DefaultForm { get; private set; }
        public event EventHandler<DefaultNotifyFormHiddenArgs> DefaultNotifyFormHidden;

        public Notify(Icon icon)
        {
            this.icon = icon;
        }

        public void UseDefaultForm()
        {
            // Repeat calls keep the existing form, so the relay handler is attached only once.
            if (DefaultForm != null) return;
            DefaultForm = new DefaultNotifyForm();
            DefaultForm.ButtonHidden += (s, e) => DefaultNotifyFormHidden?.Invoke(this, e);
        }

        /// <summary>
        /// 在界面线程显示提示窗
        /// </summary>
        /// <param name="activate">是否激活（获取焦点）</param>
        public void Show(bool activate)
        {
            UseDefaultForm();
            // The form is filled and shown on the UI thread through the main form, which lets
            // callers on worker threads use Show; Title becomes the window caption.
            Win32Window.TryInvokeThroughMainForm(win =>
            {
                DefaultForm.Text = Title;
                DefaultForm.Message = Message;
                // Without an icon the form keeps its default one.
                if (icon != null) DefaultForm.Icon = icon;
                DefaultForm.Show();
                if (activate) DefaultForm.Activate();
            });
        }

        public void Dispose()
        {
            // The property is cleared first so a later Show or UseDefaultForm builds a new form
            // rather than reusing the disposed one.
            var form = DefaultForm;
            DefaultForm = null;
            if (form != null && !form.IsDisposed)
            {
                // When called from another thread, disposal is posted to the form's own thread.
                if (form.InvokeRequired) form.BeginInvoke((Action)form.Dispose);
                else form.Dispose();
            }
        }

        /// <summary>
        /// 托盘图标闪烁一段时间
        /// </summary>
        public static Task FlashIcon(NotifyIcon notifyIcon)
        {
            // A null icon yields an already completed task, so callers can always await the
            // result.
            if (notifyIcon == null) return Task.FromResult(0);
            return Task.Factory.StartNew(() =>
            {
                // Twenty toggles half a second apart blink the icon for about ten seconds; the
                // icon is left visible at the end whatever its state was before.
                for (int i = 0; i < 20; i++)
                {
                    notifyIcon.Visible = !notifyIcon.Visible;
                    Thread.Sleep(500);
                }
                notifyIcon.Visible = true;
            });
        }
    }
}
