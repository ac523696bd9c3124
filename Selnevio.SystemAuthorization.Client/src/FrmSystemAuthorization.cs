/*
 * Shows a borderless, always-on-top dialog where the user enters a company account code and
 * verifies it against the authorization service. The ClientInfo setter fills the text box from the
 * stored code and refreshes the button's look. Verify calls the remote check, writes the accepted
 * code and the returned root URIs back into that same ClientInfo object, and closes with
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Selnevio.Common.Api.Client;
using Selnevio.Controls.Ex;
using Selnevio.SystemAuthorization.Api;
using Selnevio.SystemAuthorization.Client.Entities;
using Selnevio.SystemAuthorization.Entities;

namespace Selnevio.SystemAuthorization.Client
{
    public partial class FrmSystemAuthorization : Form
    {
        private Color EnabledForeColor;
        private Color EnabledBackColor;

        private string lastPrivateCode;

        private bool lastIsPrivate;
        private ClientInfo clientInfo;
        /// <summary>
        /// Assign before showing the form: the setter refreshes the text box and button, and a
        /// successful verify writes into this object.
        /// </summary>
        internal ClientInfo ClientInfo
        {
            get
            {
                return clientInfo;
            }
            set
            {
                clientInfo = value;
                changeInfo();
                clickEnableChange(clickEnable());
            }
        }
        public Func<string, Dictionary<int, string>> VerifyAuthCode { get; internal set; }

        /// <summary>
        /// The button colors are captured after visual styles are turned on, so clickEnableChange
        /// can restore exactly these colors.
        /// </summary>
        public FrmSystemAuthorization(Icon icon = null)
        {
            InitializeComponent();
            btnVerify.UseVisualStyleBackColor = true;
            this.EnabledForeColor = this.btnVerify.ForeColor;
            this.EnabledBackColor = this.btnVerify.BackColor;
            if (icon != null) this.Icon = icon;

            this.RegistNoBorderMoving();
            this.RegistClose(this.btn_close);
            this.RegistMin(this.btn_min);
        }

        private void txtCode_EditValueChanged(object sender, EventArgs e)
        {
            this.clickEnableChange(clickEnable());
        }
        /// <summary>
        /// True when the box is disabled or holds non-blank text; for example, enabled with "  "
        /// gives false.
        /// </summary>
        private bool clickEnable()
        {
            var enable = !this.txtCode.Enabled;
            if (!enable) enable = !string.IsNullOrWhiteSpace(this.txtCode.Text);
            return enable;
        }

        private void clickEnableChange(bool enable)
        {
            if (enable)
            {
                this.btnVerify.Cursor = Cursors.Default;
                this.btnVerify.ForeColor = this.EnabledForeColor;
                this.btnVerify.BackColor = this.EnabledBackColor;
            }
            else
            {
                // Only the colors change here, so a click still reaches btnVerify_Click.
                this.btnVerify.ForeColor = Color.DarkGray;
                this.btnVerify.BackColor = Color.LightGray;
            }
        }

        private void btnVerify_Click(object sender, EventArgs e)
        {
            if (btnVerify.Cursor == Cursors.No) return;

            var authCode = this.txtCode?.Text?.Trim();
            // A blank entry falls back to the public code, so pressing Enter on an empty box
            // verifies the public service.
            if (string.IsNullOrWhiteSpace(authCode)) authCode = ClientInfoMgr.PublicAuthCode;
            var proxy = ServiceChannelEx.GetApi<IAuthorization>();
            Dictionary<int, string> roots;
            try
            {
                roots = proxy.VerifyAuthCode(authCode, ClientType.BasisExchange);
            }
            catch (Exception)
            {
                MessageBox.Show(this, "网络异常！", "验证失败");
                return;
            }
            finally
            {
                // Runs on success and on failure, including the early return from the catch block.
                proxy.Close();
            }

            if (roots == null || roots.Count == 0)
            {
                MessageBox.Show(this, (authCode == ClientInfoMgr.PublicAuthCode) ? "公有服务无效！" : "公司账号无效！");
                return;
            }

            this.clientInfo.AuthCode = authCode;
            this.ClientInfo.RootUris = roots;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }


        private void changeInfo()
        {
            // The public code is shown as an empty box; any other code is shown and remembered in
            // lastPrivateCode.
            if (ClientInfo.AuthCode == ClientInfoMgr.PublicAuthCode)
            {
                this.txtCode.Text = "";
                lastIsPrivate = false;
                return;
            }
            this.txtCode.Text = this.lastPrivateCode = this.ClientInfo.AuthCode;
            lastIsPrivate = true;
        }
    }
}
