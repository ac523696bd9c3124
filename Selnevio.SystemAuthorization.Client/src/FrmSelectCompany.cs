/*
 * Modal dialog with one row per company and department. It pre-selects the row matching the
 * current licence code and department number, and it exposes the chosen entry once OK or a
 * double-click confirms it. Rows share their indexes with the companies list, so the selected row
 * maps straight to an item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Selnevio.SystemAuthorization.Entities;

namespace Selnevio.SystemAuthorization.Client
{
    /// <summary>
    /// 选择公司：列出账号所属的公司（名称与部门），确定后返回所选
    /// </summary>
    public class FrmSelectCompany : Form
    {
        private readonly ListBox lstCompany = new ListBox() { Location = new Point(12, 12), Size = new Size(260, 160) };
        private readonly Button btnOk = new Button() { Text = "确  定", Location = new Point(197, 180), Size = new Size(75, 28) };
        private readonly List<CompanyDepInfo> companies;

        public CompanyDepInfo SelectedCompany { get; private set; }

        public FrmSelectCompany(Icon icon, List<CompanyDepInfo> companies, string authCode, int depNo)
        {
            this.companies = companies;
            Text = "选择公司";
            if (icon != null) Icon = icon;
            ClientSize = new Size(284, 218);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            // Rows read "Name - DepName" in the order given, which keeps each row index equal to
            // its index in companies.
            foreach (var company in companies)
            {
                lstCompany.Items.Add(company.Name + " - " + company.DepName);
            }
            // FindIndex gives -1 when nothing matches, which leaves the list with no selection.
            lstCompany.SelectedIndex = companies.FindIndex(t => t.AuthCode == authCode && t.DepNo == depNo);
            // Double-clicking a row confirms it just like OK does, and Enter does too through
            // AcceptButton.
            lstCompany.DoubleClick += btnOk_Click;
            btnOk.Click += btnOk_Click;
            AcceptButton = btnOk;
            Controls.Add(lstCompany);
            Controls.Add(btnOk);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With no row selected the dialog stays open and SelectedCompany stays null.
            if (lstCompany.SelectedIndex < 0) return;
            SelectedCompany = companies[lstCompany.SelectedIndex];
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
