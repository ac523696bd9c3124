/*
 * Drives the platform's update helper end to end against an update service and package server the
 * test hosts locally, then checks the files in the working directory, the update ini entries and
 * the local zip cache. Each test starts the service with StartUpdateService, creates the main
 * form, then builds an UpdateHelper through reflection and calls its members by name. The
 * constructor seeds a server folder and a fresh working directory and switches the current
 * directory to it. Dispose restores that directory and stops helpers and hosts in reverse order.
 * Two more tests cover the tray menu offered for a newer application and the progress bar window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IUpdate;
using Platform;
using Platform.Notify;
using Selnevio.Common.Resources;
using Selnevio.Controls.PlatformNotify;
using Selnevio.SystemAuthorization.Client;
using StubServers;
using Xunit;

namespace Security.Tests
{
    /// <summary>Platform's updates, tray menu and progress window, begun behind the licence check
    /// (no client info is needed by UpdateHelper), against the update stand-in the test hosts itself.</summary>
    public class PlatformTests : IDisposable
    {
        const string PackageRoot = "http://127.0.0.1:17664/";
        readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Becomes the current directory, so relative paths such as "logs" and "explorer.log", and
        /// the files an update writes, all land here.
        /// </summary>
        readonly string work = TestSupport.NewDir();
        readonly string folder;
        /// <summary>
        /// The service writes its packages here; the earlier-zip test asserts this directory never
        /// appears, which shows nothing was downloaded.
        /// </summary>
        readonly string packageDir;
        /// <summary>
        /// Cleanups are added in start order and run in reverse, so a helper stops before the hosts
        /// it calls are closed.
        /// </summary>
        readonly List<IDisposable> running = new List<IDisposable>();

        public PlatformTests()
        {
            var root = TestSupport.NewDir();
            folder = Path.Combine(root, "folder");
            packageDir = Path.Combine(root, "packages");
            Directory.CreateDirectory(Path.Combine(folder, "PC_ClientKey", "sub"));
            // The update tests expect this "v2" content in the working directory once an update
            // has been applied.
            File.WriteAllText(Path.Combine(folder, "PC_ClientKey", "readme.txt"), "v2");
            File.WriteAllText(Path.Combine(folder, "PC_ClientKey", "sub", "data.txt"), "data");
            // The tray-menu test later waits for an explorer.log in this directory that contains
            // the download URL.
            File.Copy(Path.Combine(oldDirectory, "explorer.exe"), Path.Combine(work, "explorer.exe"));
            TestSupport.ResetData();
            // This is changed last, once every file it depends on is in place.
            Environment.CurrentDirectory = work;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            // Reverse order: helpers registered after their hosts are disposed first.
            foreach (var item in Enumerable.Reverse(running)) item.Dispose();
            // Closes any progress bar a test left open.
            FrmBarMessage.CloseProcessBar();
        }

        /// <summary>The update stand-in on UpdateService and PackageService; wrap may change its answers.</summary>
        void StartUpdateService(Version newExe = null, Func<IUpdateSer, IUpdateSer> wrap = null)
        {
            // newExe is passed to the service; only the tray-menu test sets it.
            IUpdateSer service = new FolderUpdateService(folder, packageDir, PackageRoot, newExe);
            // When wrap is null, the plain service is hosted as is.
            var host = TestSupport.Host<IUpdateSer>(wrap?.Invoke(service) ?? service, "http://127.0.0.1:17663/");
            var packages = Program.ServePackages(PackageRoot, packageDir);
            running.Add(new Disposer(() => { host.Close(); packages.Close(); }));
        }

        static Form MainForm() => TestSupport.MainForm;

        /// <summary>The UpdateHelper that Program.Main makes; its members are called as Main calls them.</summary>
        dynamic NewUpdateHelper()
        {
            // The type is found by its full name in FrmMain's assembly and built with its
            // parameterless constructor.
            var helper = Activator.CreateInstance(typeof(FrmMain).Assembly.GetType("Platform.UpdateHelper"));
            running.Add(new Disposer(() =>
            {
                // BackGroundCheck's loop ends within one round after Dispose.
                var task = TestSupport.Field<Task>(helper, "task");
                ((IDisposable)helper).Dispose();
                // The wait is capped at 15000 ms; the null check covers a helper whose background
                // task never started.
                task?.Wait(15000);
            }));
            // The Caller wrapper lets calls such as FistCheck(0, true) bind by name at run time.
            return new Caller(helper);
        }

        IniClass Ini => new IniClass(EnvironmentPath.UpdateIniPath);

        /// <summary>
        /// Takes the newest UTC write time across all server files, converts it to local time and
        /// formats it with milliseconds. For example, files written at 10:00:00.123 and
        /// 10:05:00.456 local give "…10:05:00.456". After a fresh download the ini version must
        /// equal this value.
        /// </summary>
        string ServerVersion => new DirectoryInfo(Path.Combine(folder, "PC_ClientKey")).GetFiles("*", SearchOption.AllDirectories)
            .Max(t => t.LastWriteTimeUtc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");

        [Fact]
        public void FistCheck_downloads_checks_unpacks_and_applies_the_update()
        {
            StartUpdateService();
            MainForm();
            NewUpdateHelper().FistCheck(0, true);
            Assert.Equal("v2", File.ReadAllText(Path.Combine(work, "readme.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(work, "sub", "data.txt")));
            Assert.Equal(ServerVersion, Ini.IniReadValue("update", "version"));
            // The downloaded zip must be removed from local data once it has been applied.
            Assert.Empty(Directory.GetFiles(EnvironmentPath.LocalDataPath, "*.zip"));
        }

        /// <summary>
        /// Single instance mode lets the host serve this one wrapper object for every call.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class WrongHash : IUpdateSer
        {
            readonly IUpdateSer inner;
            public WrongHash(IUpdateSer inner) { this.inner = inner; }
            public DateTime GetVersionSer(string key, string version, DateTime? lastUpdateTime, string authCode, int? depNo, string clientId, bool isStart) =>
                inner.GetVersionSer(key, version, lastUpdateTime, authCode, depNo, clientId, isStart);
            public Dictionary<string, string> GetFilesHashSer(string key) => inner.GetFilesHashSer(key);
            /// <summary>
            /// Keeps the package key but replaces the second value with "wrong", so the downloaded
            /// package fails its check.
            /// </summary>
            public KeyValuePair<string, string> GetPackageSer(string key, string[] files) =>
                new KeyValuePair<string, string>(inner.GetPackageSer(key, files).Key, "wrong");
            /// <summary>
            /// Returning null means no newer application is offered.
            /// </summary>
            public string GetExeNewVersion(string oldVersion, string authCode = null, int? depNo = null) => null;
            public DateTime GetVersion() => throw new NotSupportedException();
            public Dictionary<string, string> GetFilesHash() => throw new NotSupportedException();
            public KeyValuePair<string, string> GetPackage(string[] files) => throw new NotSupportedException();
        }

        [Fact]
        public void FistCheck_drops_a_package_whose_hash_differs()
        {
            StartUpdateService(wrap: inner => new WrongHash(inner));
            MainForm();
            NewUpdateHelper().FistCheck(0, true);
            Assert.False(File.Exists(Path.Combine(work, "readme.txt")));
            // The version stays empty because nothing was applied.
            Assert.Equal("", Ini.IniReadValue("update", "version"));
            Assert.Empty(Directory.GetFiles(EnvironmentPath.LocalDataPath, "*.zip"));
        }

        [Fact]
        public void FistCheck_applies_a_package_downloaded_under_an_hour_ago_without_a_new_download()
        {
            StartUpdateService();
            // Builds a one-entry zip in local data and records it in the "updating" section as
            // version "v1". FistCheck should apply this zip rather than download a new one.
            var zip = Path.Combine(EnvironmentPath.LocalDataPath, "earlier.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("readme.txt").Open()))
                writer.Write("from earlier");
            Ini.IniWriteValue("updating", "zipfile", zip);
            Ini.IniWriteValue("updating", "zipfileVer", "v1");
            MainForm();
            NewUpdateHelper().FistCheck(0, true);
            Assert.Equal("from earlier", File.ReadAllText(Path.Combine(work, "readme.txt")));
            Assert.Equal("v1", Ini.IniReadValue("update", "version"));
            // The zipfile entry is cleared once the saved package has been applied.
            Assert.Equal("", Ini.IniReadValue("updating", "zipfile"));
            Assert.False(Directory.Exists(packageDir));
        }

        [Fact]
        public void BackGroundCheck_downloads_quietly_offers_the_update_and_cleans_old_logs()
        {
            Directory.CreateDirectory("logs");
            File.WriteAllText("logs/old.log", "old");
            // old.log is eight days old and new.log is current; only the old one should be
            // removed.
            File.SetLastWriteTime("logs/old.log", DateTime.Now.AddDays(-8));
            File.WriteAllText("logs/new.log", "new");
            StartUpdateService();
            MainForm();
            NewUpdateHelper().BackGroundCheck();

            // The popup is waited for with a longer limit of 60 passed to OpenForm.
            var popup = TestSupport.OpenForm<DefaultNotifyForm>(60);
            Assert.Equal(new[] { "更新提示", "立即更新", "稍后提示", "不再提示" },
                TestSupport.On(popup, () => new[] { popup.Text, popup.Button1Text, popup.Button2Text, popup.Button3Text }));
            // Before the click, the package has been downloaded and recorded but not yet applied.
            Assert.True(File.Exists(Ini.IniReadValue("updating", "zipfile")));
            Assert.False(File.Exists(Path.Combine(work, "readme.txt")));
            Assert.False(File.Exists("logs/old.log"));
            Assert.True(File.Exists("logs/new.log"));

            var button1 = popup.Controls.OfType<Button>().First(b => b.Name == "button1");
            // The click is posted to the popup's thread so that the test thread does not block.
            popup.BeginInvoke((Action)button1.PerformClick);
            // The ini version gets a value only when applying has finished, so the test waits on
            // it.
            TestSupport.WaitFor(() => Ini.IniReadValue("update", "version") != "");
            Assert.Equal("v2", File.ReadAllText(Path.Combine(work, "readme.txt")));
            Assert.Equal(ServerVersion, Ini.IniReadValue("update", "version"));
        }

        [Fact]
        public void A_newer_application_adds_the_tray_menu_entries_that_open_their_URL()
        {
            // Version 99.0 makes the service offer an application newer than the running one.
            StartUpdateService(new Version(99, 0));
            var main = MainForm();
            NewUpdateHelper().FistCheck(0, true);
            var url = TestSupport.WaitFor(() => ClientInfoMgr.NewExeDownLoadWebUrl);
            Assert.Equal(PackageRoot + "download/Platform-99.0.exe", url);

            var menu = TestSupport.Field<NotifyIcon>(main, "notifyIcon").ContextMenuStrip;
            // The menu is read on the main form's thread and polled until it holds exactly two
            // items.
            var items = TestSupport.WaitFor(() => TestSupport.On(main, () => menu.Items.Count == 2 ? menu.Items.Cast<ToolStripItem>().ToArray() : null));
            Assert.Equal(new[] { "下载新应用", "打开官网" }, items.Select(t => t.Text));
            TestSupport.On(main, () => items[0].PerformClick());
            Assert.Contains(url, TestSupport.WaitFor(() => File.Exists("explorer.log") ? File.ReadAllText("explorer.log") : null));
        }

        [Fact]
        public void Progress_bar_shows_updates_and_closes_only_for_its_own_id()
        {
            var main = MainForm();
            // Opens the bar with close id "id1".
            FrmBarMessage.ShowProcessBar("first", 1, 10, "id1");
            var bar = TestSupport.OpenForm<FrmBarMessage>();
            var label = bar.Controls.OfType<Label>().Single();
            Assert.Equal("id1", bar.CloseId);
            // A call without an id updates the same window: its label text and a progress value of
            // 5.
            FrmBarMessage.ShowProcessBar("second", 5, 10);
            TestSupport.WaitFor(() => TestSupport.On(bar, () => label.Text == "second"));
            Assert.Equal(5, TestSupport.On(bar, () => bar.Controls.OfType<ProgressBar>().Single().Value));

            // Closing without an id leaves the bar open, because it was opened with "id1".
            FrmBarMessage.CloseProcessBar();
            Assert.True(TestSupport.On(bar, () => bar.Visible));
            int thread = 0;
            // InvokeAct must run its action on the main form's UI thread; the managed thread ids
            // are compared to check this.
            FrmBarMessage.InvokeAct(() => thread = Thread.CurrentThread.ManagedThreadId);
            Assert.Equal(TestSupport.On(main, () => Thread.CurrentThread.ManagedThreadId), thread);

            FrmBarMessage.CloseProcessBar("id1");
            // Either disposal or hiding counts as closed.
            TestSupport.WaitFor(() => bar.IsDisposed || !bar.Visible);
        }

        /// <summary>
        /// Runs the given action on Dispose, so plain lambdas can be kept in running.
        /// </summary>
        class Disposer : IDisposable
        {
            readonly Action action;
            public Disposer(Action action) { this.action = action; }
            public void Dispose() => action();
        }

        /// <summary>Calls UpdateHelper's internal members by name.</summary>
        class Caller : System.Dynamic.DynamicObject
        {
            readonly object target;
            public Caller(object target) { this.target = target; }
            public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
            {
                // The method is looked up by name alone, across public and non-public instance
                // methods. An overloaded name makes GetMethod throw, and a missing one leaves
                // null, so Invoke fails. Invoke needs every argument, optional ones included.
                result = target.GetType().GetMethod(binder.Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Invoke(target, args);
                return true;
            }
        }
    }
}
