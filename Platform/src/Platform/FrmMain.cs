/*
 * Main window that takes its caption and icon from shared resources and owns a tray icon, visible
 * from construction, whose context menu starts empty.
 */
using System.Windows.Forms;
using Selnevio.Common.Resources;

namespace Platform
{
    /// <summary>
    /// 主窗体：UpdateHelper 在其托盘图标的菜单中加入官网与新应用的入口
    /// </summary>
    public class FrmMain : Form
    {
        private NotifyIcon notifyIcon = new NotifyIcon() { Icon = Pictures.Icon, Text = "Platform", ContextMenuStrip = new ContextMenuStrip(), Visible = true };

        public FrmMain()
        {
            Text = "Platform";
            Icon = Pictures.Icon;
        }
    }
}
