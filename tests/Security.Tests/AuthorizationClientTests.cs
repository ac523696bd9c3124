/*
 * Tests for the client-side licence flow in ClientInfoMgr, run against the tests' own licence
 * service. They cover the start-up check, entering a code in a dialog, trials, reporting a login,
 * choosing among companies and reading local settings. Dialogs open on separate STA threads and
 * are driven through BeginInvoke and reflection while the test thread waits for their results.
 * Every test first resets stored data so no licence from an earlier run remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selnevio.Common.Api.Client;
using Selnevio.SystemAuthorization.Client;
using Selnevio.SystemAuthorization.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>The licence check and the stored client info. Granted answers come
    /// from the tests' own licence service, never from the stand-in.</summary>
    public class AuthorizationClientTests
    {
        /// <summary>
        /// Roots returned for accepted codes: the Business service type maps to a local address,
        /// keyed by the enum's number as the contract's dictionary expects.
        /// </summary>
        static readonly Dictionary<int, string> roots = new Dictionary<int, string> { { (int)ServiceType.Business, "http://127.0.0.1:17671/" } };

        /// <summary>
        /// Runs a call that may show a modal form on a background STA thread, which WinForms
        /// dialogs require. Its result comes back as a task so the test can keep driving the UI.
        /// </summary>
        static Task<bool> OnSta(Func<bool> func)
        {
            var done = new TaskCompletionSource<bool>();
            var thread = new Thread(() => done.SetResult(func()));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return done.Task;
        }

        static string MessageShown()
        {
            // Waits for the visible message box, found by Mono's internal form type name, and
            // reads its text from a private field.
            var box = TestSupport.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible));
            var text = TestSupport.Field<string>(box, "msgbox_text");
            // The box is closed on its own thread, and waiting for it to hide lets the code that
            // showed it carry on before the next step.
            box.BeginInvoke((Action)box.Close);
            TestSupport.WaitFor(() => !box.Visible);
            return text;
        }

        /// <summary>
        /// PictureBox has no PerformClick, so the protected OnClick is called through reflection on
        /// the control's thread.
        /// </summary>
        static void Click(Control control) =>
            control.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty })));

        [Fact]
        public void InitClient_fails_when_the_licence_service_refuses_or_is_unreachable()
        {
            TestSupport.ResetData();
            // The service runs with no codes registered, so the check is refused and nothing is
            // stored; with the service stopped the check fails as well.
            TestSupport.Authorization();
            Assert.False(ClientInfoMgr.InitClient());
            Assert.Empty(ClientInfoMgr.GetOldLoginInfo());

            TestSupport.Authorization(running: false);
            Assert.False(ClientInfoMgr.InitClient());
        }

        [Fact]
        public void InitClient_stores_the_public_roots_and_reuses_them_without_the_service()
        {
            TestSupport.ResetData();
            // With "public" registered the first check succeeds and keeps that code, so "public"
            // is the code InitClient verifies when nothing is stored yet.
            TestSupport.Authorization().Codes["public"] = roots;
            Assert.True(ClientInfoMgr.InitClient());
            Assert.Equal("public", ClientInfoMgr.AuthCode);
            Assert.Equal("http://127.0.0.1:17671/", ServiceType.Business.GetRootUri());

            // With the service stopped and roots cleared, the stored roots are loaded again, so a
            // stored licence needs no network.
            TestSupport.Authorization(running: false);
            ServiceChannelEx.ClearRootUris();
            Assert.True(ClientInfoMgr.InitClient());
            Assert.Equal("http://127.0.0.1:17671/", ServiceType.Business.GetRootUri());
        }

        [Fact]
        public void InitClient_takes_the_company_registered_for_this_device()
        {
            TestSupport.ResetData();
            // The company registered for this device has code C1 and one App service; InitClient
            // stores the code and sets the App root from it.
            TestSupport.Authorization().Company = new CompanyBaseInfo()
            {
                AuthCode = "C1",
                CompanyServices = new List<CompanyServiceInfo> { new CompanyServiceInfo() { ServiceType = ServiceType.App, RootUri = "http://127.0.0.1:17672/" } }
            };
            Assert.True(ClientInfoMgr.InitClient());
            Assert.Equal("C1", ClientInfoMgr.GetOldLoginInfo()["AuthCode"]);
            Assert.Equal("http://127.0.0.1:17672/", ServiceType.App.GetRootUri());
        }

        [Fact]
        public void ChangeAuthCode_reports_refused_and_unreachable_codes_closes_and_stores_an_accepted_one()
        {
            TestSupport.ResetData();
            TestSupport.Authorization();
            // ChangeAuthCode blocks on its dialog, so it runs on an STA thread while this thread
            // finds the form and its private controls.
            var result = OnSta(ClientInfoMgr.ChangeAuthCode);
            var form = TestSupport.OpenForm<FrmSystemAuthorization>();
            var txtCode = TestSupport.Field<TextBox>(form, "txtCode");
            var btnVerify = TestSupport.Field<Button>(form, "btnVerify");
            Assert.Equal("", TestSupport.On(form, () => txtCode.Text));

            // Enters a code, presses Verify and returns the message the dialog shows in response.
            string verify(string code)
            {
                TestSupport.On(form, () => txtCode.Text = code);
                btnVerify.BeginInvoke((Action)btnVerify.PerformClick);
                return MessageShown();
            }
            // Code "bad" is refused as an invalid company account, and a blank code is tried as
            // the public service and refused. With the service stopped, the same attempt reports a
            // network error.
            Assert.Equal("公司账号无效！", verify("bad"));
            Assert.Equal("公有服务无效！", verify(" "));
            TestSupport.Authorization(running: false);
            Assert.Equal("网络异常！", verify(" "));

            // Closing the dialog without an accepted code makes ChangeAuthCode return false and
            // leaves nothing stored.
            Click(TestSupport.Field<PictureBox>(form, "btn_close"));
            Assert.False(result.Result);
            Assert.Empty(ClientInfoMgr.GetOldLoginInfo());

            TestSupport.Authorization().Codes["C2"] = roots;
            result = OnSta(ClientInfoMgr.ChangeAuthCode);
            // A fresh visible dialog, not the earlier form object, is awaited before its controls
            // are read.
            form = TestSupport.WaitFor(() => Application.OpenForms.OfType<FrmSystemAuthorization>().FirstOrDefault(f => f.Visible && f != form));
            txtCode = TestSupport.Field<TextBox>(form, "txtCode");
            btnVerify = TestSupport.Field<Button>(form, "btnVerify");
            TestSupport.On(form, () => txtCode.Text = "C2");
            // An accepted code closes the dialog by itself: the result turns true, and the code,
            // the stored info and the roots are all updated.
            btnVerify.BeginInvoke((Action)btnVerify.PerformClick);
            Assert.True(result.Result);
            Assert.Equal("C2", ClientInfoMgr.AuthCode);
            Assert.Equal("C2", ClientInfoMgr.GetOldLoginInfo()["AuthCode"]);
            Assert.Equal("http://127.0.0.1:17671/", ServiceType.Business.GetRootUri());
        }

        [Fact]
        public void ChangeAuthToTest_is_refused_or_stores_the_trial_and_UpLoadUserInfo_reports_the_login()
        {
            TestSupport.ResetData();
            var auth = TestSupport.Authorization();
            // The service offers no trial yet, so the switch is refused.
            Assert.False(ClientInfoMgr.ChangeAuthToTest());

            // A trial with code T1 and the shared roots is accepted and stored like a normal code.
            auth.Test = new KeyValuePair<string, Dictionary<int, string>>("T1", roots);
            Assert.True(ClientInfoMgr.ChangeAuthToTest());
            Assert.Equal("T1", ClientInfoMgr.GetOldLoginInfo()["AuthCode"]);
            Assert.Equal("http://127.0.0.1:17671/", ServiceType.Business.GetRootUri());

            object sender = null;
            EventHandler<EventArgs> handler = (s, e) => sender = s;
            ClientInfoMgr.LoginSuccessed += handler;
            // UpLoadUserInfo keeps the account and department, raises LoginSuccessed with a
            // non-null sender and sends the login to the service.
            ClientInfoMgr.UpLoadUserInfo("acc", 7);
            ClientInfoMgr.LoginSuccessed -= handler;
            Assert.Equal("acc", ClientInfoMgr.LoginAccount);
            Assert.Equal(7, ClientInfoMgr.DepNo);
            Assert.NotNull(sender);
            // The report may arrive after UpLoadUserInfo returns, so the recorded logins are
            // polled under their lock. The expected string joins device id, code, department,
            // account and client type with bars, in the order of SetAppClientAuthInfo's
            // parameters.
            var login = TestSupport.WaitFor(() => { lock (auth.Logins) return auth.Logins.FirstOrDefault(); });
            Assert.Equal($"{ClientInfoMgr.getDeviceId()}|T1|7|acc|App", login);
        }

        [Fact]
        public void SetCompanysByAccount_takes_a_single_company_and_asks_among_several()
        {
            TestSupport.ResetData();
            var auth = TestSupport.Authorization();
            // With no companies for the account, nothing is stored.
            ClientInfoMgr.SetCompanysByAccount("acc", "dev");
            Assert.Empty(ClientInfoMgr.GetOldLoginInfo());
            CompanyDepInfo company(string code, int depNo) => new CompanyDepInfo()
            {
                Name = "N" + code, DepName = "D" + depNo, AuthCode = code, DepNo = depNo,
                CompanyServices = new List<CompanyServiceInfo> { new CompanyServiceInfo() { ServiceType = ServiceType.App, RootUri = "http://127.0.0.1:17673/" + code } }
            };
            auth.Companies = new List<CompanyDepInfo> { company("K1", 3) };
            // A single company is taken without asking, and its code and department number are
            // stored.
            Assert.True(ClientInfoMgr.SetCompanysByAccount("acc", "dev"));
            Assert.Equal("K1", ClientInfoMgr.AuthCode);
            Assert.Equal("3", ClientInfoMgr.GetOldLoginInfo()["DepNo"]);

            auth.Companies = new List<CompanyDepInfo> { company("K2", 4), company("K3", 5) };
            // Two companies open FrmSelectCompany. Picking the second row stores K3 and sets its
            // App root, which gains a trailing slash.
            var result = OnSta(() => ClientInfoMgr.SetCompanysByAccount("acc", "dev"));
            var form = TestSupport.OpenForm<FrmSelectCompany>();
            // Controls are taken by index, because the list was added first and the OK button
            // second.
            var list = (ListBox)form.Controls[0];
            Assert.Equal(new[] { "NK2 - D4", "NK3 - D5" }, TestSupport.On(form, () => list.Items.Cast<string>().ToArray()));
            TestSupport.On(form, () => list.SelectedIndex = 1);
            var ok = (Button)form.Controls[1];
            ok.BeginInvoke((Action)ok.PerformClick);
            Assert.True(result.Result);
            Assert.Equal("K3", ClientInfoMgr.AuthCode);
            Assert.Equal("http://127.0.0.1:17673/K3/", ServiceType.App.GetRootUri());
        }

        [Fact]
        public void Local_settings_come_from_staticConfig_and_the_stored_info()
        {
            TestSupport.ResetData();
            // Settings are "Key:value" lines split at the first colon, so the register URL keeps
            // its own colons.
            File.WriteAllLines("staticConfig.txt", new[] { "HomePage:x", "RegistUrl:http://127.0.0.1:5/#/register" });
            try
            {
                Assert.Equal("http://127.0.0.1:5/#/register", ClientInfoMgr.GetRegistUrl());
                Assert.Equal("x", ClientInfoMgr.GetStaticConfigStr("HomePage", null));
                // Unknown keys and empty keys both give null.
                Assert.Null(ClientInfoMgr.GetStaticConfigStr("Missing"));
                Assert.Null(ClientInfoMgr.GetStaticConfigStr(""));
            }
            finally
            {
                File.Delete("staticConfig.txt");
            }
            // After ResetData no login info is stored.
            Assert.Empty(ClientInfoMgr.GetOldLoginInfo());
            // The device id ends with an underscore followed by this machine's MAC address.
            Assert.EndsWith("_" + Selnevio.Common.Basics.Compute.ComputerInfo.Instance().MacAddress, ClientInfoMgr.getDeviceId());
            // The home page address is non-empty even without the settings file.
            Assert.False(string.IsNullOrWhiteSpace(ClientInfoMgr.HomePageWebUrl));
        }
    }
}
