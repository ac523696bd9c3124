using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Selnevio.Common.Resources;
using Selnevio.SystemAuthorization.Api;
using Selnevio.SystemAuthorization.Entities;
using Xunit;

// The tests share static state (service roots, the stored client info, open forms): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    static class TestSupport
    {
        public const string BasicRoot = "http://127.0.0.1:17662/";
        static ServiceHost authorizationHost;

        static TestSupport()
        {
            // The product's data folder (LiteDB client info, update ini) goes to a folder of the tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewDir());
            // Under Mono a synchronous WCF call made on a thread that has the Windows Forms
            // synchronisation context (as the authorisation form's click handler makes) now and then
            // waits for that same thread forever; the tests' window threads run without one.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Empties the data folder (stored client info, update ini), leaving it as the licence check does.</summary>
        public static void ResetData()
        {
            if (Directory.Exists(EnvironmentPath.LocalDataPath)) Directory.Delete(EnvironmentPath.LocalDataPath, true);
            Directory.CreateDirectory(EnvironmentPath.LocalDataPath);
        }

        public static ServiceHost Host<TContract>(object service, string root)
        {
            var host = new ServiceHost(service, new Uri(root));
            host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding("HttpBindConfig"), typeof(TContract).FullName + ".svc");
            host.Open();
            return host;
        }

        /// <summary>The licence service the tests host themselves at the configured BasicServiceRoot.</summary>
        public static TestAuthorization Authorization(bool running = true)
        {
            authorizationHost?.Close();
            authorizationHost = null;
            TestAuthorization.Instance.Reset();
            // as InitClient does at the start
            Selnevio.Common.Api.Client.ServiceChannelEx.SetRootUri(Selnevio.Common.Api.Client.ServiceType.Basics, GenerateTool.ConstConfigMgr.GetConst(GenerateTool.ConstName.BasicServiceRoot));
            if (running) authorizationHost = Host<IAuthorization>(TestAuthorization.Instance, BasicRoot);
            return TestAuthorization.Instance;
        }

        static readonly Lazy<Form> mainForm = new Lazy<Form>(() =>
        {
            Form form = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new Platform.FrmMain();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)));
            return form;
        });

        /// <summary>Platform's main form, running its message loop for the whole run as Main's Application.Run does.</summary>
        public static Form MainForm => mainForm.Value;

        public static T WaitFor<T>(Func<T> probe, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                T value = default(T);
                try { value = probe(); } catch (InvalidOperationException) { }
                if (!EqualityComparer<T>.Default.Equals(value, default(T))) return value;
                if (DateTime.Now > end) throw new TimeoutException("waited in vain for " + typeof(T).Name);
                Thread.Sleep(100);
            }
        }

        public static T OpenForm<T>(int seconds = 30) where T : Form =>
            WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible), seconds);

        /// <summary>Runs on the form's own thread.</summary>
        public static T On<T>(Control control, Func<T> func) => (T)control.Invoke(func);
        public static void On(Control control, Action action) => control.Invoke(action);

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>The tests' own licence service: it answers what the test sets, and records the logins.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class TestAuthorization : IAuthorization
    {
        public static readonly TestAuthorization Instance = new TestAuthorization();
        public Dictionary<string, Dictionary<int, string>> Codes;
        public KeyValuePair<string, Dictionary<int, string>> Test;
        public CompanyBaseInfo Company;
        public List<CompanyDepInfo> Companies;
        public List<string> Logins;

        public void Reset()
        {
            Codes = new Dictionary<string, Dictionary<int, string>>();
            Test = default(KeyValuePair<string, Dictionary<int, string>>);
            Company = null;
            Companies = null;
            Logins = new List<string>();
        }

        public Dictionary<int, string> VerifyAuthCode(string authCode, ClientType clientType) => Codes.TryGetValue(authCode, out var roots) ? roots : null;
        public KeyValuePair<string, Dictionary<int, string>> VerifyAuthTest(ClientType clientType) => Test;
        public CompanyBaseInfo GetAppClientAuthInfo(string deviceId, ClientType clientType) => Company;
        public void SetAppClientAuthInfo(string deviceId, string authCode, int depNo, string loginAccount, ClientType clientType)
        {
            lock (Logins) Logins.Add($"{deviceId}|{authCode}|{depNo}|{loginAccount}|{clientType}");
        }
        public List<CompanyDepInfo> GetUserCompanyInfo(string account, string deviceId, ClientType clientType, int applicationType) => Companies;
    }
}
