/*
 * Lets a borderless form be dragged by its client area, and wires controls to close or minimize a
 * form. One static dictionary, shared by every registered form, holds the negated cursor offset
 * for each form being dragged. Left MouseDown records that offset, MouseMove repositions the form
 * from it, and MouseUp removes the entry to end the drag.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Selnevio.Controls.Ex
{
    /// <summary>
    /// 窗口功能扩展类
    /// </summary>
    public static class NoBorderFormEx
    {
        /// <summary>
        /// 无边框窗体拖动记录集合
        /// </summary>
        static Dictionary<Form, Point> RegistNoBorderMovingRecorder;

        /// <summary>
        /// 注册当前窗体为无边框拖动窗体
        /// </summary>
        /// <param name="form"></param>
        public static void RegistNoBorderMoving(this Form form)
        {
            // Created on the first registration only, so one dictionary serves every form.
            if (RegistNoBorderMovingRecorder == null) { RegistNoBorderMovingRecorder = new Dictionary<Form, Point>(); }
            form.MouseDown += (s, e) =>
            {
                Form f = s as Form;
                if (e.Button == MouseButtons.Left && !RegistNoBorderMovingRecorder.ContainsKey(f))
                {
                    // Storing the negated client point means that adding it to the cursor's screen
                    // position gives the form's new location.
                    RegistNoBorderMovingRecorder.Add(form, new Point(-e.X, -e.Y));
                }
            };

            form.MouseMove += (s, e) =>
            {
                Form f = s as Form;
                if (RegistNoBorderMovingRecorder.ContainsKey(f))
                {
                    Point p = Control.MousePosition;
                    Point n = RegistNoBorderMovingRecorder[f];
                    // For example, grabbing at (10,20) stores (-10,-20); with the cursor at screen
                    // (500,300), the form moves to (490,280).
                    p.Offset(n);
                    f.Location = p;
                }
            };

            form.MouseUp += (s, e) =>
            {
                Form f = s as Form;
                if (RegistNoBorderMovingRecorder.ContainsKey(f))
                {
                    RegistNoBorderMovingRecorder.Remove(f);
                }
            };
        }

        public static void RegistClose(this Form form, Control control)
        {
            control.Click += (s, e) =>
            {
                form .Close();
            };
        }

        public static void RegistMin(this Form form, Control control)
        {
            control.Click += (s, e) =>
            {
                form.WindowState = FormWindowState.Minimized;
            };
        }
    }
}
