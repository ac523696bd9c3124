/*
 * Provides an installer class that install tools discover through RunInstaller(true) and drive
 * through the install and uninstall events. A static constructor hooks assembly resolution so that
 * DLLs anywhere under the installer's folder can be loaded. Before installing, it records the
 * installation and data folders and imports the certificate file shipped beside the assembly.
 * Before uninstalling, it records the same folders and attaches a handler that deletes both once
 * uninstall finishes. setDir must run before the other steps, because ImportCert and
 * AffterUninstall read only the baseDir and dataDir fields it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Selnevio.Common.Resources;

namespace Selnevio.Installer
{
    [RunInstaller(true)] 
    public  class MyInstaller : System.Configuration.Install.Installer
    {
        private string baseDir;
        private string dataDir;
        static MyInstaller()
        {
            // The handler is registered once per AppDomain, before any instance exists, so
            // dependencies the loader cannot find on its own are resolved before they are first
            // used.
            AppDomain.CurrentDomain.AssemblyResolve += 
                     new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            // Only requests that have no requesting assembly are handled. Their simple name is
            // matched as a file name under the installer's folder, and all subfolders are
            // searched.
            if (args.RequestingAssembly == null)
            {
                try
                {
                    AssemblyName assemblyName = new AssemblyName(args.Name);
                    DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    FileInfo[] fs = dir.GetFiles(assemblyName.Name + ".dll", SearchOption.AllDirectories);
                    if (fs == null)
                        return null;
                    FileInfo fi = null;
                    foreach (FileInfo f in fs)
                    {
                        // The most recently written match is kept. The first file always beats
                        // DateTime.MinValue, and a later file replaces it only if strictly newer,
                        // so a tie keeps the one listed earlier.
                        if (f.LastWriteTime > (fi == null? DateTime.MinValue:fi.LastWriteTime))
                            fi = f;

                    }
                    if (fi != null)
                    {

                        return Assembly.LoadFile(fi.FullName);
                    }
                }
                catch
                {
                }
            }

            // Null is returned when nothing matches or any step throws, so the runtime reports its
            // usual load failure.
            return null;
        }

        System.ComponentModel.IContainer components = null;
        public MyInstaller()
        {
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // This must come first because ImportCert builds its file path from baseDir.
            setDir();
                base.OnBeforeInstall(savedState);
                // Any failure during import is swallowed, so installation goes on without the
                // certificate.
                try
                {
                    ImportCert();
                }
                catch
                {
                }


        }
         
        public void AffterUninstall()
        {
            // Execution stops here when a debugger is attached, so the cleanup can be stepped
            // through.
            if (Debugger.IsAttached) Debugger.Break();
            try
            {
                // The data folder is removed under its own catch, so a failure here, such as a
                // missing folder or a null path, does not stop removal of the installation folder.
                Directory.Delete(dataDir, true);
            }
            catch
            {
            }
            try
            {
                if (!string.IsNullOrWhiteSpace(baseDir))
                {
                    try
                    {
                        // The file is deleted in its own try, so a failure here still lets the
                        // recursive folder delete be attempted.
                        File.Delete(Path.Combine(baseDir, "inUpdateingFile"));
                    }
                    catch { }
                    try
                    {
                        // This recursively removes the folder that holds this assembly, along with
                        // any files that remain in it.
                        Directory.Delete(baseDir, true);
                    }
                    catch 
                    {
                    }
                }
               
            }
            catch
            {
            }
        }
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            setDir();
            base.OnBeforeUninstall(savedState);
            // When the base class raises AfterUninstall, the lambda runs AffterUninstall with the
            // baseDir and dataDir that setDir just filled on this same instance.
            this.AfterUninstall += new InstallEventHandler((s,e) => { this.AffterUninstall(); });
        }

        private IWin32Window ParentForm
        {
            get
            {
                try
                {
                    Process curPros = Process.GetCurrentProcess();
                    Process[] pros = Process.GetProcessesByName(curPros.ProcessName, curPros.MachineName);
                    string productName = ProductName;
                    foreach (Process p in pros)
                    {

                        if (string.IsNullOrEmpty(productName))
                        {
                            if (p.MainWindowHandle != IntPtr.Zero)
                                return NativeWindow.FromHandle(p.MainWindowHandle);

                        }
                        else if (p.MainWindowTitle == productName)
                        {
                            if (p.MainWindowHandle != IntPtr.Zero)
                            {
                                NativeWindow win = new NativeWindow();
                                win.AssignHandle(p.MainWindowHandle);
                                parentFormProcess = p;
                                return win;
                            }

                        }
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        private string ProductName
        {
            get
            {
                try
                {
                    return this.Context.Parameters["productname"];
                }
                catch
                {

                    return null;
                }
            }
        }
        private Process parentFormProcess;
        /// <summary>
        /// Each lookup has its own catch, so a failure leaves only that field null while the other
        /// is still set.
        /// </summary>
        private void setDir()
        {
            try
            {
                baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch
            {
            }
            try
            {
               dataDir = InstallerHandler.ConstData.LocalDataPath;
            }
            catch
            {
            }
        }

        private bool deleteEnptyDir(string dir)
        {
            bool b = false;
            foreach (string s in Directory.GetDirectories(dir))
            {
                if (deleteEnptyDir(s))
                    b = true;
            }
            if (Directory.GetFiles(dir).Length != 0)
                b = true;
            if (!b)
            {
                Directory.Delete(dir);
            }
            return b;
        }

        /// <summary>
        /// If the certificate file exists, it is added to the current user's personal store and to
        /// the local machine's trusted root store. When the file is absent, nothing happens.
        /// Writing to the machine store needs administrator rights, and the exception is caught by
        /// OnBeforeInstall.
        /// </summary>
        private void ImportCert()
        {


            string certfile = Path.Combine(baseDir, "selnevio.cer");
            if (File.Exists(certfile))
            {
                X509Certificate2 cert = new X509Certificate2(certfile);
                if (cert != null)
                {
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    //打开数据存储区
                    store.Open(OpenFlags.ReadWrite);
                    // Because of the Contains check, running the install again does not add a
                    // duplicate certificate.
                    if (!store.Certificates.Contains(cert))
                    {
                        store.Add(cert);
                    }

                    //另外保存到一个仅本计算机的受信任的区
                    X509Store s = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                    //打开数据存储区
                    s.Open(OpenFlags.ReadWrite);
                    if (!s.Certificates.Contains(cert))
                    {
                        s.Add(cert);
                    }

                }
            }
        }


        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary> 
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose and only if it was created.
            // Otherwise only the base class cleans up.
            if (disposing)
            {
                if (components!= null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #region 组件设计器生成的代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary> 
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
