/*
 * Keeps the desktop client up to date. A version service says whether a newer build exists; the
 * changed files then arrive as one hashed package, which is unpacked into a staging folder and
 * moved over the install directory. When files are locked or need elevation, the external
 * Updateing.exe finishes the copy. FistCheck runs one blocking check at startup and then fetches a
 * new-app download link in the background, while BackGroundCheck starts a loop that trims old logs
 * and repeats the check every five minutes. The ini file holds the installed version and any
 * pending package, so a package downloaded but not yet applied survives a restart, and a tray icon
 * menu shows the home page and new-app links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selnevio.Common.Resources;
using LogEx;

using Selnevio.Common.Api.Client;
using Selnevio.Controls.PlatformNotify;
using Selnevio.Controls.Ex;

using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;
using Platform.Notify;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using GenerateTool;
using Platform.Properties;
using SevenZip;
using Selnevio.SystemAuthorization.Client;

namespace Platform
{
    class UpdateHelper:IDisposable
    {
        /// <summary>
        /// Client key sent with every service call to choose which product's versions, file hashes
        /// and packages the service returns.
        /// </summary>
        const string pcClientKey = "PC_ClientKey";
        private string baseDir { get; }
        private string SVersionTime { get; set; }
        /// <summary>
        /// Ini file used as persistent state: section "update" holds version, updatetime and
        /// downloadtime, and section "updating" holds the pending package path (zipfile) and its
        /// version (zipfileVer).
        /// </summary>
        private IniClass iniHelp { get; set; }
        /// <summary>
        /// Set at the end of FistCheck whether the check succeeded or not.
        /// </summary>
        public bool StartUpdateChecked { get; set; }
        /// <summary>
        /// When true, a downloaded or pending package is applied at once; when false, a
        /// notification asks the user first. FistCheck sets it to true and every pass of the
        /// background loop resets it to false.
        /// </summary>
        public bool DirectUpdate { get; set; }
        /// <summary>
        /// Gates showProcessBar; updateFromZip turns it on, so unpacking and copying always show
        /// progress.
        /// </summary>
        public bool ShowProgesBar { get; set; }
        /// <summary>
        /// Last error from a check, download, hash check or unpack; it is stored here rather than
        /// rethrown.
        /// </summary>
        public Exception Exception { get; private set; }
        /// <summary>
        /// Passed to the restarted process as updatingcount=N+1 when the helper finishes an update;
        /// BackGroundCheck and a fully in-process update reset it to 0.
        /// </summary>
        public int UpdatingCount { get; private set; }
        /// <summary>
        /// Set by Dispose; the checking loop ends at its next iteration.
        /// </summary>
        private bool disposing = false;
        /// <summary>
        /// Set by the third notification button and never cleared, so this instance shows no more
        /// update prompts.
        /// </summary>
        private bool noMorePrompt = false;
        private Selnevio.Controls.PlatformNotify.Notify notify = null;
        private StreamWriter logWriter = null;
        /// <summary>
        /// Static root of the update service, filled by getUpdateService; updating combines
        /// relative package URLs with it, so a service must have been fetched before a download.
        /// </summary>
        private static string updateRootUri = null;
        private readonly Process curProcess;
        /// <summary>
        /// Staging folder under the local data path; archives are unpacked here and then moved into
        /// the working directory.
        /// </summary>
        private readonly string updateingTmpDir;
        /// <summary>
        /// Stays null when the device id lookup throws, and is then sent to the service as null.
        /// </summary>
        private readonly string deviceId;
        readonly LogMgr logger;

        public UpdateHelper()
        {
            iniHelp = new IniClass(EnvironmentPath.UpdateIniPath);
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            curProcess = Process.GetCurrentProcess();
            updateingTmpDir = Path.Combine(EnvironmentPath.LocalDataPath, "updateing");
            try
            {
                deviceId = ClientInfoMgr.getDeviceId();
            }
            catch { }
            logger = LogMgr.Get();
        }

        /// <summary>
        /// Runs one synchronous check with a single retry. When foucseCheck is false no service is
        /// created, so checkUpdate only applies a pending package named in the ini file. Example:
        /// the first attempt throws, trytCount goes 0 to 1 and the loop retries; a second throw
        /// fails 1 &lt; 1, so the error is stored in Exception and the loop ends.
        /// </summary>
        internal void FistCheck(int updatingCount, bool foucseCheck)
        {
            UpdatingCount = updatingCount;
            DirectUpdate = ShowProgesBar = true;
            IUpdate.IUpdateSer service = null;
            int trytCount = 0;
            while (true)
            {
                try
                {
                    if (foucseCheck)
                    {
                        service = getUpdateService();
                    }
                    // The same flag turns on the server check, a file comparison even when
                    // versions match, and the force flag sent to the server.
                    checkUpdate(service, foucseCheck, foucseCheck, foucseCheck);
                    break;
                }
                catch (Exception exc)
                {
                    if (trytCount++ < 1)
                    {
                        continue;
                    }
                    Exception = exc;
                    break;
                }
                finally
                {
                    // Runs after every attempt, so each retry closes its own service before
                    // getUpdateService makes a new one.
                    if (service != null)
                    {
                        try
                        {
                            service.Close();
                        }
                        catch { }
                    }
                }
            }
            // The new-app link lookup and tray icon setup run off the calling thread, so startup
            // is not held up; their errors are ignored.
            Task.Factory.StartNew(() => {
                try
                {
                    checkExe();
                }
                catch { }
            });
            StartUpdateChecked = true;
        }

        /// <summary>
        /// Uses the root URI set for ServiceType.PERMISSION. If none is set, whether by exception
        /// or a blank value, it falls back to the "UpdateService" constant and stores that, so
        /// later calls reuse it. The caller owns the returned client and must Close it.
        /// </summary>
        private static IUpdate.IUpdateSer getUpdateService()
        {
            string uri = null;
            try
            {
                uri = ServiceChannelEx.GetRootUri(ServiceType.PERMISSION);
            }
            catch (RootUriNotSetException) { }

            if (string.IsNullOrWhiteSpace(uri))
            {
                uri = ConstConfigMgr.GetConst("UpdateService");
                ServiceChannelEx.SetRootUri(ServiceType.PERMISSION, uri);
            }
            updateRootUri = ServiceChannelEx.GetRootUri(ServiceType.PERMISSION);
            return ServiceChannelEx.GetApi<IUpdate.IUpdateSer>(ServiceType.PERMISSION);
        }

        private Task task = null;
        /// <summary>
        /// Hides any current tray icon and then starts the checking loop, unless an earlier loop
        /// task is still running, so repeated calls never run two loops at once.
        /// </summary>
        internal void BackGroundCheck()
        {
            try
            {
                hidenIcon();
            }
            catch { }
            if (task != null && !task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
            {
                return;
            }
            UpdatingCount = 0;
            task = Task.Factory.StartNew(() => {
                try
                {
                    checking();
                }
                catch (Exception exc)
                {
                    logErr(exc);
                }
            });
        }

        /// <summary>
        /// Background loop. The first server check comes five seconds after the loop starts, and
        /// each later one five minutes after the last success. isClean is true only on the first
        /// successful pass, which forces a full file comparison once. Each pass ends with a
        /// five-second sleep, even after a failure.
        /// </summary>
        private void checking()
        {
            // Waits until a form is open, so the progress bar and notification have a UI to attach
            // to.
            while ((Application.OpenForms?.Count ?? 0) == 0)
            {
                Thread.Sleep(500);
            }

            Application.ApplicationExit += (object s1, EventArgs e1)=> {
                this.Dispose();
            };

            DateTime dt = DateTime.Now.AddSeconds(5);
            bool isClean = true;
            int exceptCount = 5;
            while (!disposing)
            {
                try
                {
                    #region 清日志
                    // "logs" is resolved against the current working directory; any file older
                    // than seven days or larger than 50 MB is deleted.
                    if (Directory.Exists("logs"))
                    {
                        DirectoryInfo folder = new DirectoryInfo("logs");
                        foreach (FileInfo file in folder.GetFiles("*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                if (file.LastWriteTime.AddDays(7) < DateTime.Now || file.Length > 50 * 1024 * 1024)
                                {
                                    file.Delete();
                                }
                            }
                            catch { }
                        }
                    }
                    #endregion
                }
                catch { }
                // Reset on every pass because updateFromZip turns the progress bar on and an
                // earlier pass may have left it on.
                DirectUpdate = ShowProgesBar = false;
                try
                {
                    if (dt < DateTime.Now)
                    {
                        var service = getUpdateService();
                        try
                        {
                            checkUpdate(service, true, isClean, false);
                            isClean = false;
                            dt = DateTime.Now.AddMinutes(5);
                        }
                        finally
                        {
                            service.Close();
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The counter is checked before it drops and is not reset on success. Starting
                    // at 5, the sixth failure finds 0, so the next check moves 30 minutes out and
                    // the counter starts again at 5; earlier failures leave dt alone, so the check
                    // is retried on the next five-second pass.
                    if (exceptCount-- <= 0)
                    {
                        exceptCount = 5;
                        dt = DateTime.Now.AddMinutes(30);
                    }
                    Exception = exc;
                    logErr(exc);
                }
                finally
                {
                    Thread.Sleep(5000);
                    FrmBarMessage.CloseProcessBar();
                }
            }
            task = null;
        }

        /// <summary>
        /// Order of steps: first ask the server for its latest version, if allowed; then apply a
        /// pending package downloaded within the last hour; otherwise compare files when versions
        /// differ or a check is forced. If the server's version is below MinVersion, it returns
        /// before looking at any pending package.
        /// </summary>
        private void checkUpdate(IUpdate.IUpdateSer service, bool checkSerVer, bool focusCheckLocalFile, bool focusUpdate)
        {
            try
            {
                string localVer = iniHelp.IniReadValue("update", "version");
                string dtStr = iniHelp.IniReadValue("update", "updatetime");
                string EXEfile = iniHelp.IniReadValue("updating", "zipfile");
                string EXEfileVer = iniHelp.IniReadValue("updating", "zipfileVer");
                string newVer = null;
                if (checkSerVer && service != null)
                {
                    // An updatetime that is missing or does not parse becomes null.
                    DateTime? dt = DateTime.TryParse(dtStr ?? "", out DateTime tmp) ? tmp : (DateTime?)null;
                    var authCode = ClientInfoMgr.AuthCode;
                    var depNo = ClientInfoMgr.DepNo;
                    // Without an auth code or department number from ClientInfoMgr, the values
                    // stored by the older program are tried instead.
                    if (string.IsNullOrEmpty(authCode) || depNo == 0)
                    {
                        try
                        {
                            readOldLoginInfo(ref authCode, ref depNo);
                        }
                        catch { }
                    }
                    DateTime ver = service.GetVersionSer(pcClientKey, localVer, dt, authCode, depNo, deviceId, focusUpdate);
                    if (ver < IUpdate.ComData.MinVersion)
                    {
                        return;
                    }
                    // Formatted in local time with the same format the ini version uses, so the
                    // string comparison below can find equal versions.
                    newVer = ver.ToLocalTime().ToString(IUpdate.ComData.DateTimeFormat);
                }
                if (!string.IsNullOrWhiteSpace(EXEfileVer) && !string.IsNullOrWhiteSpace(EXEfile) && File.Exists(EXEfile))
                {
                    // Only a package created within the last 60 minutes is reused; an older one is
                    // ignored and the code goes on to the server file comparison.
                    if ((DateTime.Now - File.GetCreationTime(EXEfile)).TotalMinutes < 60)
                    {
                        FrmBarMessage.CloseProcessBar();
                        if (DirectUpdate)
                        {
                            updateFromZip(new string[] { EXEfile }, EXEfileVer);
                        }
                        else
                        {
                            showNotify(new string[] { EXEfile }, EXEfileVer);
                        }
                        return;
                    }
                }

                if (service != null)
                {
                    // With no server check, newVer stays null, so only a forced check reaches the
                    // file comparison.
                    if (focusCheckLocalFile || (newVer != null && localVer != newVer))
                    {
                        checkingUpdate(service, newVer);
                    }
                }
            }
            finally
            {
                FrmBarMessage.CloseProcessBar();
            }
        }

        /// <summary>
        /// Gets the server's file hash list and lets UpdateEx.GetUpdateFile pick the files that
        /// need updating. Entries with a non-null value are logged as warnings and dropped; the
        /// remaining keys are sent to GetPackageSer, which returns the package URL and its expected
        /// hash.
        /// </summary>
        private void checkingUpdate(IUpdate.IUpdateSer service, string newVersion)
        {
            var files = service.GetFilesHashSer(pcClientKey);
            if (files == null)
            {
                return;
            }
            var needUpdates = UpdateEx.GetUpdateFile(files);
            if ((needUpdates?.Any()) != true)
            {
                return;
            }
            // The keys are copied first because removing entries while enumerating the
            // dictionary's own Keys would throw.
            foreach (var tmp in needUpdates.Keys.ToArray())
            {
                if (needUpdates[tmp] != null)
                {
                    logger.Warn(needUpdates[tmp]);
                    needUpdates.Remove(tmp);
                }
            }
            if (needUpdates.Count > 0)
            {
                var url = service.GetPackageSer(pcClientKey, needUpdates.Keys.ToArray());
                updating(url.Key, url.Value, newVersion);
            }            
        }

        /// <summary>
        /// Downloads the package into the local data path with progress, checks its base64 hash
        /// against the server's value, then applies it or stores it as pending. Every failure
        /// deletes the partial file and returns after showing a message.
        /// </summary>
        private void updating(string url, string hashCode, string newVersion)
        {
            string packageName = Path.GetFileName(url);
            showProcessBar("下载新版本...", -1, -1);
            string packageFile = Path.Combine(EnvironmentPath.LocalDataPath, packageName);

            try
            {
                if (File.Exists(packageFile))
                {
                    File.Delete(packageFile);
                }
            }
            catch { }
            try
            {
                // A relative package path is joined to the service root with Path.Combine; a full
                // URL is used as it is.
                if(!url.Contains("://"))
                {
                    url = Path.Combine(updateRootUri, url);
                }
                if (!UpdateEx.DownloadFile(url, packageFile, (recieved, total, per) => showProcessBar("正在下载 " + packageName + "...(" + getFlowSize(recieved) + "/" + getFlowSize(total) + ")", per, 100)))
                {
                    showProcessBar(packageName + " 下载失败！", -1, -1);
                    deleteFile(packageFile);
                    return;
                }
            }
            catch (Exception exc)
            {
                Exception = exc;
                showProcessBar(packageName + " 下载失败: " + exc.Message, -1, -1);
                deleteFile(packageFile);
                return;
            }

            try
            {
                // A mismatched hash is treated as a failed download.
                if (UpdateEx.GetHashBase64String(new FileInfo(packageFile)) != hashCode)
                {
                    showProcessBar(packageName + " 检验失败！", -1, -1);
                    deleteFile(packageFile);
                    return;
                }
            }
            catch (Exception exc)
            {
                Exception = exc;
                showProcessBar(packageName + " 检验失败: " + exc.Message, -1, -1);
                deleteFile(packageFile);
                return;
            }

            iniHelp.IniWriteValue("update", "downloadtime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (DirectUpdate)//在升级失败后，再次启动程序弹出升级提示窗口/独立安装后需要手动立即调用更新
            {
                updateFromZip(new string[] { packageFile }, newVersion);
            }
            else
            {
                // Stored so the next check within 60 minutes can apply this package without
                // downloading it again.
                iniHelp.IniWriteValue("updating", "zipfile", packageFile);
                iniHelp.IniWriteValue("updating", "zipfileVer", newVersion);
                FrmBarMessage.CloseProcessBar();
                showNotify(new[] { packageFile }, newVersion);
            }
        }
        
        /// <summary>
        /// Unpacks each archive into the staging folder, deletes the archives and clears the
        /// pending entries, then moves staged files into the working directory. If anything could
        /// not be moved, Updateing.exe is started hidden (elevated with runas when needed) with the
        /// product key, a staging|target mapping, the optional version, a restart command for
        /// Platform.exe and the ini path. Otherwise the version and update time are written here.
        /// </summary>
        private void updateFromZip(IEnumerable<string> files, string version)
        {
            int maximum;
            ShowProgesBar = true;
            showProcessBar("解压...");
            try
            {
                // Starts at 100 per archive and grows when an archive reports more entries; for
                // example, two archives start at 200.
                maximum = 100 * files.Count();
                int zipCountPre = 0;
                foreach (var file in files)
                {
                    int zipCountTmp = 0;
                    // zipCountPre shifts the displayed count, so progress keeps counting across
                    // archives.
                    file.UnZip7(updateingTmpDir, (name, zipCount, size, total) => {
                        if (zipCount > maximum)
                        {
                            maximum = zipCount;
                        }
                        showProcessBar($"({zipCountPre + zipCount}/{maximum})解压...{name}({getFlowSize(size)}/{getFlowSize(total)})", zipCount, maximum);
                        zipCountTmp = zipCount;
                    });
                    zipCountPre += zipCountTmp;
                }
            }
            catch (Exception exc)
            {
                Exception = exc;
                showProcessBar("解压失败：" + exc.Message, -1, -1);
                // On an unpack failure the archives are deleted but the pending ini entries are
                // kept.
                deleteFile(files);
                return;
            }
            deleteFile(files);

            // Cleared only after a successful unpack, because the archive files are already gone.
            iniHelp.IniWriteValue("updating", "zipfileVer", "");
            iniHelp.IniWriteValue("updating", "zipfile", "");

            int count = 0;
            // "./" is relative to the current working directory.
            var movedFiles = moveTo(out bool needAdmin, updateingTmpDir, "./", (name) => {
                count++;
                if (count > maximum)
                {
                    maximum = count;
                }
                showProcessBar($"({count}/{maximum})复制...{name}", count, maximum);
            });
            // The helper runs when elevation is needed, when moveTo reports files whose source
            // still exists, or when top-level files remain in the staging folder.
            if (needAdmin || (movedFiles?.Count > 0) || (Directory.Exists(updateingTmpDir) && Directory.GetFiles(updateingTmpDir).Length > 0))
            {
                var curPath = Path.GetFullPath("./");
                var proc = new Process();
                proc.StartInfo = new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = needAdmin ? "runas" : "",
                    FileName= Path.GetFullPath("./Updateing.exe"),
                    Arguments = $"-k \"Platform\" -m \"{updateingTmpDir}|{curPath} \"{(version == null ? "" : $" -v \"{version}\"")} -e \"Platform.exe updatingcount={UpdatingCount + 1}\" -p \"UPDATE_PASSWORD_PLACEHOLDER\" -i \"{EnvironmentPath.UpdateIniPath}\""
                };
                showProcessBar("更新完成！重启程序...");

                bool isExit = false;
                // A Win32Exception at process start, such as declining elevation, asks whether to
                // retry; answering No ends the loop without starting the helper.
                while (!isExit)
                {
                    try
                    {
                        if (proc.Start())
                        {
                            proc.WaitForExit();//不能注释，注释后关闭程序后不能启动自动重新复制，猜测原因 赋予管理员权限后，这个进程有三个
                        }
                        isExit = true;
                    }
                    catch (Win32Exception exc)
                    {
                        if (DialogResult.Yes != Win32Window.ShowDialog(exc.Message + " 是否重试？", "升级失败", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1))
                        {
                            isExit = true;
                        }
                    }
                }
            }
            else
            {
                // Everything was moved in process, so the restart counter is cleared and the
                // installed version is recorded here.
                UpdatingCount = 0;
                if (version != null)
                {
                    iniHelp.IniWriteValue("update", "version", version);
                }
                iniHelp.IniWriteValue("update", "updatetime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                showProcessBar("更新完成！");
            }
        }

        private static void deleteFile(IEnumerable<string> files)
        {
            deleteFile(files.ToArray());
        }

        /// <summary>
        /// Forces a garbage collection and waits half a second before deleting; each delete that
        /// fails is skipped silently.
        /// </summary>
        private static void deleteFile(params string[] files)
        {
            try
            {
                GC.Collect();
            }
            catch { }
            finally
            {
                Thread.Sleep(500);
            }
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// Moves the tree under dirFrom into dirTo, recursing into subfolders and deleting source
        /// folders it has emptied. It stops at once with needAdmin set when creating a folder or
        /// moving a file raises UnauthorizedAccessException. It returns the target paths of files
        /// whose source still exists after the move attempt.
        /// </summary>
        private List<string> moveTo(out bool needAdmin, string dirFrom, string dirTo, Action<string> actMove = null)
        {
            needAdmin = false;
            List<string> rtn = new List<string>();
            if (!Directory.Exists(dirTo))
            {
                try
                {
                    Directory.CreateDirectory(dirTo);
                }
                catch (UnauthorizedAccessException)
                {
                    needAdmin = true;
                }
                catch { }
            }
            if (needAdmin)
            {
                return rtn;
            }
            foreach (var file in Directory.GetFileSystemEntries(dirFrom))
            {
                actMove?.Invoke(file);
                // The target path is the entry's path relative to dirFrom, as given by
                // GetRelativePath, joined to dirTo. Both parts are trimmed of dots and slashes, so
                // a dirTo of "./" becomes "" and "bin\a.dll" lands at "bin\a.dll" under the
                // working directory.
                var newfile = Path.Combine(dirTo.Trim('.', '\\', '/'), file.GetRelativePath(dirFrom, StringComparison.CurrentCultureIgnoreCase).Trim('.', '\\', '/'));
                if (Directory.Exists(file))
                {
                    rtn.AddRange(moveTo(out needAdmin, file, newfile, actMove));
                    if (needAdmin)
                    {
                        return rtn;
                    }
                }
                else
                {
                    if (needAdmin)
                    {
                        return rtn;
                    }
                    // The existing target is deleted first because File.Move fails when the
                    // destination already exists.
                    if (File.Exists(newfile))
                    {
                        try
                        {
                            File.Delete(newfile);
                        }
                        catch { }
                    }
                    try
                    {
                        File.Move(file, newfile);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        needAdmin = true;
                    }
                    catch { }
                    if (needAdmin)
                    {
                        return rtn;
                    }
                    // The source still existing means the move failed for some reason other than
                    // access, so the file is left for the helper process.
                    if (File.Exists(file))
                    {
                        rtn.Add(newfile);
                    }
                }
            }
            try
            {
                // Only an empty source folder is removed; a folder that still has files stays for
                // Updateing.exe.
                if (Directory.GetFileSystemEntries(dirFrom)?.Length == 0)
                {
                    Directory.Delete(dirFrom);
                }
            }
            catch { }
            return rtn;
        }

        /// <summary>
        /// Stops the checking loop and removes the notification and tray icon.
        /// </summary>
        public void Dispose()
        {
            disposing = true;
            notify?.Dispose();
            notify = null;
            hidenIcon();
        }

        private void showProcessBar(string msg, int value=-1, int maximum=-1)
        {
            if (!ShowProgesBar)
            {
                return;
            }
            FrmBarMessage.ShowProcessBar(msg, value, maximum);
        }
        
        /// <summary>
        /// Creates the notification once and reuses it. Button 1 disposes it and runs updateFromZip
        /// on a thread-pool thread through the delegate's BeginInvoke; button 3 stops all further
        /// prompts; button 2 does nothing, so the next background pass prompts again.
        /// </summary>
        private void showNotify(IEnumerable<string> files, string version)
        {
            if (noMorePrompt)
            {
                return;
            }
            if (notify == null)
            {
                notify = new Selnevio.Controls.PlatformNotify.Notify(Pictures.Icon)
                {
                    Title  = "更新提示",
                    Message= "新程序已下载就绪，是否立即更新？",
                    ToolTipIcon = ToolTipIcon.Info
                };
                notify.UseDefaultForm();
                notify.DefaultForm.Button1Text = "立即更新";
                notify.DefaultForm.Button2Text = "稍后提示";
                notify.DefaultForm.Button3Text = "不再提示";
                notify.DefaultNotifyFormHidden += (object s, DefaultNotifyFormHiddenArgs e) => {
                    if (e.ButtonClicked == 1)
                    {
                        notify?.Dispose();
                        notify = null;
                        new Action<IEnumerable<string>, string>(updateFromZip).BeginInvoke(files, version, null, null);
                    }
                    else if (e.ButtonClicked == 3)
                    {
                        noMorePrompt = true;
                    }
                };
            }
            try
            {
                notify.Show(false); 
            }
            catch { }
        }

        /// <summary>
        /// Bytes are shown up to 1999 and kilobytes below 1 MiB, with two decimals. For example,
        /// 1500 gives "1500B", 2048 gives "2.00KB" and 3145728 gives "3.00MB".
        /// </summary>
        private string getFlowSize(long recieved)
        {
            if (recieved < 2000)
            {
                return recieved.ToString() + "B";
            }
            else if (recieved < 1024 * 1024)
            {
                return (recieved / 1024.0).ToString("n2") + "KB";
            }

            return (recieved / 1048576.0).ToString("n2") + "MB";
        }

        private void logErr(Exception exc, bool inner = false)
        {
            try
            {
                LogMgr.Get().Error(exc);
            }
            catch { }
        }

        /// <summary>
        /// Asks the service for a new application download URL for the running product version and
        /// stores a non-blank answer in ClientInfoMgr. It then calls showIcon, so the tray menu can
        /// offer the link.
        /// </summary>
        private void checkExe()
        {
            try
            {
                var service = getUpdateService();
                try
                {
                    string newExeUrl = service.GetExeNewVersion(Application.ProductVersion, ClientInfoMgr.AuthCode, ClientInfoMgr.DepNo);
                    if (!string.IsNullOrWhiteSpace(newExeUrl))
                    {
                        ClientInfoMgr.NewExeDownLoadWebUrl = newExeUrl;
                    }
                }
                finally
                {
                    service.Close();
                }
            }
            catch { }

            try
            {
                showIcon();
            }
            catch { }
        }
        /// <summary>
        /// When the tracked form closes, the current icon is hidden and a new search for an open
        /// form starts in the background.
        /// </summary>
        private void frmClosing(object s, EventArgs e)
        {
            Task.Factory.StartNew(showIcon);
            try
            {
                if(notifyIcon!=null)
                    notifyIcon.Visible = false;
            }
            catch { }
        }

        private Task notifyIconTask = null;
        private NotifyIcon notifyIcon = null;

        /// <summary>
        /// Overwrites the ref values only when the old login info has the matching key; a DepNo
        /// that fails to parse sets depNo to 0, because TryParse writes 0 on failure.
        /// </summary>
        internal static void readOldLoginInfo(ref string authCode, ref int depNo)
        {//如果存在老程序
            try
            {
                var tmps = ClientInfoMgr.GetOldLoginInfo();
                if (tmps.ContainsKey("AuthCode"))
                {
                    authCode = tmps["AuthCode"] ;
                }
                if (tmps.ContainsKey("DepNo"))
                {
                    int.TryParse(tmps["DepNo"], out depNo);
                }
            }
            catch { }
        }
        /// <summary>
        /// Polls once a second for an open, live form whose type is in the Platform namespace, and
        /// gives up after the sixth empty poll. For Notify or LoginAuthentication forms it builds
        /// its own tray icon on that form's UI thread. For other forms it takes the first private
        /// NotifyIcon field of the form and adds its menu items to that icon.
        /// </summary>
        private void showIcon()
        {
            try
            {
                Form frm = null;
                int count = 0;
                while (frm == null)
                {
                    Thread.Sleep(1000);
                    if (Application.OpenForms?.Count > 0)
                    {
                        foreach (var a in Application.OpenForms)
                        {
                            var f = a as Form;
                            // The loop does not break, so the last matching form in OpenForms
                            // wins.
                            if (f != null && f.Created && !f.Disposing && !f.IsDisposed && f.GetType().FullName.StartsWith("Platform."))
                            {
                                frm = f;
                            }
                        }
                        if (frm != null && frm.Created && !frm.Disposing && !frm.IsDisposed)
                        {
                            // Removed before adding, so repeated calls never attach the handler
                            // twice.
                            frm.FormClosed -= frmClosing;
                            frm.FormClosed += frmClosing;
                            break;
                        }
                        else
                        {
                            frm = null;
                        }
                    }
                    if (++count > 5)
                    {
                        return;
                    }
                }
                var frmType = frm.GetType();
                var frmTypeName = frmType.FullName;
                if (frmTypeName.StartsWith("Platform.Notify.") || frmTypeName.StartsWith("Platform.LoginAuthentication."))
                {
                    try
                    {
                        // BeginInvoke creates the NotifyIcon and its menu on the form's UI thread.
                        frm.BeginInvoke(new Action(() => {
                            try
                            {
                                if (notifyIcon == null)
                                {
                                    NotifyIcon objicon = new NotifyIcon();
                                    objicon.Icon = Pictures.Icon;
                                    objicon.Text = "";

                                    var cms = new ContextMenuStrip();
                                    cms.Name = "contextMenuStrip1";
                                    cms.Size = new Size(125, 48);
                                    objicon.ContextMenuStrip = cms;

                                    objicon.MouseClick += (object s, MouseEventArgs e) => {
                                        switch (e.Button)
                                        {
                                            case MouseButtons.Left:
                                            case MouseButtons.Right:
                                                objicon.ContextMenuStrip?.Show(Control.MousePosition);
                                                break;
                                        }
                                    };
                                    notifyIcon = objicon;
                                }
                                notifyIcon.Visible = true;
                                showCms();
                            }
                            catch { }
                        }));
                    }
                    catch
                    {
                        // If the form cannot take the call, the icon is hidden and the whole
                        // search runs again after one second.
                        if (notifyIcon != null)
                            notifyIcon.Visible = false;
                        Thread.Sleep(1000);
                        showIcon();
                    }
                    return;
                }
                else
                {
                    if (notifyIcon != null)
                    {
                        hidenIcon();
                    }
                }
                try
                {
                    // Reflection finds the form's first non-public instance field of type
                    // NotifyIcon.
                    var icon = frmType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(t => typeof(NotifyIcon).Equals(t.FieldType))?.GetValue(frm) as NotifyIcon;
                    if (icon != null)
                    {
                        notifyIcon = icon;
                        showCms();
                    }
                }
                catch
                {
                    showIcon();
                }
            }
            catch { }
        }

        /// <summary>
        /// Hides and disposes whichever icon is held, created here or taken from a form, and always
        /// clears the reference, even if disposing throws.
        /// </summary>
        private void hidenIcon()
        {
            try
            {
                if (notifyIcon != null)
                {
                    notifyIcon.Visible = false;
                    notifyIcon.Dispose();
                }
            }
            catch { }
            finally
            {
                notifyIcon = null;
            }
        }
        private void flashIcon()
        {
            try
            {
                notifyIconTask = Selnevio.Controls.PlatformNotify.Notify.FlashIcon(notifyIcon);
            }
            catch { }
        }
        /// <summary>
        /// Adds "open website" and "download new app" items at the top of the tray menu when their
        /// URLs are set. A name check against a snapshot of the current items keeps each item from
        /// being added twice. The download item goes in second, so it ends up first, and the icon
        /// flashes whenever a download URL is present.
        /// </summary>
        private void showCms()
        {
            try
            {
                var cms = notifyIcon.ContextMenuStrip;
                if (cms == null)
                {
                    return;
                }
                ToolStripItem[] items = null;
                try
                {
                    items = cms.Items?.Cast<ToolStripItem>().ToArray();
                }
                catch { }

                if (!string.IsNullOrWhiteSpace(ClientInfoMgr.HomePageWebUrl))
                {
                    if (!(items?.Any(t => t.Name == "openWeb") == true))
                    {
                        var btn = new ToolStripMenuItem()
                        {
                            Name = "openWeb",
                            Size = new Size(124, 22),
                            Text = "打开官网"
                        };
                        btn.Click += (s, e) => {
                            // The URL is handed to explorer.exe, which opens it in the default
                            // browser.
                            Process.Start("explorer.exe", ClientInfoMgr.HomePageWebUrl);
                        };
                        cms.Items.Insert(0, btn);
                    }
                }
                if (!string.IsNullOrWhiteSpace(ClientInfoMgr.NewExeDownLoadWebUrl))
                {
                    if (!(items?.Any(t => t.Name == "dwonloadExe") == true))
                    {
                        var btn = new ToolStripMenuItem()
                        {
                            Name = "dwonloadExe",
                            Size = new Size(124, 22),
                            Text = "下载新应用"
                        };
                        btn.Click += (s, e) => {
                            Process.Start("explorer.exe", ClientInfoMgr.NewExeDownLoadWebUrl);
                        };
                        cms.Items.Insert(0, btn);
                    }
                }
            }
            catch { }

            try
            {
                if (!string.IsNullOrWhiteSpace(ClientInfoMgr.NewExeDownLoadWebUrl))
                {
                    flashIcon();
                }
            }
            catch { }
        }
    }
}
