/*
 * Tests for form helpers. RegistNoBorderMoving, RegistClose and RegistMin turn a borderless form
 * and plain controls into drag, close and minimise handles. Win32Window finds the topmost form,
 * runs calls on the UI thread and shows message boxes. Forms are created and touched on the main
 * form's thread through TestSupport.On, and mouse events are raised through reflection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selnevio.Controls.Ex;
using Xunit;

namespace Security.Tests
{
    /// <summary>Borderless forms and the top window.</summary>
    public class ControlsTests
    {
        /// <summary>
        /// Calls a protected On… event method of Control by name, since those events cannot be
        /// raised from outside.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

        [Fact]
        public void A_borderless_form_drags_with_the_mouse_minimises_and_closes()
        {
            var main = TestSupport.MainForm;
            Button close = null;
            var form = TestSupport.On(main, () =>
            {
                var f = new Form() { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(100, 100) };
                f.Controls.Add(close = new Button());
                f.RegistNoBorderMoving();
                f.RegistClose(close);
                f.Show();
                return f;
            });
            TestSupport.On(form, () =>
            {
                // The press is at client point (10, 5). Moving the cursor to (300, 200) should put
                // the form at (290, 195), which keeps that offset under the cursor.
                Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 5, 0));
                Cursor.Position = new Point(300, 200);
                Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            });
            // Mono moves a top-level window asynchronously.
            TestSupport.WaitFor(() => TestSupport.On(form, () => form.Location) == new Point(290, 195), 5);
            TestSupport.On(form, () =>
            {
                // After the release, cursor moves with no button pressed must leave the form where
                // it was.
                Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Cursor.Position = new Point(400, 300);
                Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            });
            // Gives a move time to show up, since Mono applies moves asynchronously and a form
            // that wrongly followed the cursor would otherwise go unnoticed.
            Thread.Sleep(500);
            Assert.Equal(new Point(290, 195), TestSupport.On(form, () => form.Location));
            // The button registered through RegistClose closes the form, or at least hides it.
            form.BeginInvoke((Action)close.PerformClick);
            TestSupport.WaitFor(() => form.IsDisposed || !form.Visible);

            // Without a window manager (Xvfb) only a window not yet shown keeps its state.
            var unshown = new Form();
            var min = new Button();
            // RegistMin makes the button minimise its form when clicked.
            unshown.RegistMin(min);
            Raise(min, "OnClick", EventArgs.Empty);
            Assert.Equal(FormWindowState.Minimized, unshown.WindowState);
        }

        [Fact]
        public void The_top_window_is_the_topmost_form_and_calls_run_on_its_thread()
        {
            var main = TestSupport.MainForm;
            var top = TestSupport.On(main, () => { var f = new Form() { TopMost = true, Text = "top" }; f.Show(); return f; });
            try
            {
                // The topmost visible form is the one returned as the single top window.
                Assert.Same(top, Win32Window.TryGetOneWindow());

                int uiThread = TestSupport.On(main, () => Thread.CurrentThread.ManagedThreadId);
                // The function overload returns its value computed on the UI thread.
                Assert.Equal(uiThread, Win32Window.TryInvokeThroughMainForm<int>((Func<int>)(() => Thread.CurrentThread.ManagedThreadId)));
                IWin32Window passed = null;
                int actionThread = 0;
                // The action overload receives the top window and also runs on the UI thread.
                Win32Window.TryInvokeThroughMainForm(w => { passed = w; actionThread = Thread.CurrentThread.ManagedThreadId; });
                Assert.Same(top, passed);
                Assert.Equal(uiThread, actionThread);

                // ShowDialog blocks, so it runs on a worker thread while the test finds the box,
                // checks its caption and text and presses No, which becomes the returned result.
                var answer = Task.Run(() => Win32Window.ShowDialog("text", "caption", MessageBoxButtons.YesNo));
                var box = TestSupport.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible));
                Assert.Equal("caption", TestSupport.On(box, () => box.Text));
                Assert.Equal("text", TestSupport.Field<string>(box, "msgbox_text"));
                var no = TestSupport.Field<Button[]>(box, "buttons").First(b => b?.Text == "No");
                box.BeginInvoke((Action)no.PerformClick);
                Assert.Equal(DialogResult.No, answer.Result);
            }
            finally
            {
                // The topmost form is closed on its own thread so later tests do not find it as
                // the top window.
                TestSupport.On(top, top.Close);
            }
        }
    }
}
