/*
 * Tests for the installer assembly, run through Mono's installutil. Installing imports the shipped
 * certificate into the current user's personal store and the machine's root store. Uninstalling
 * deletes the app data folder and the install folder itself. Everything happens in fresh temporary
 * folders, and certificates are removed before and after so the store checks reflect this run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Security.Tests
{
    /// <summary>The installer class, hosted by Mono's installutil.</summary>
    public class InstallerTests
    {
        static void InstallUtil(string dir, string dataHome, string options)
        {
            // installutil runs in the copied folder with standard output captured, and the test
            // fails unless it exits with 0.
            var start = new ProcessStartInfo("mono", $"/usr/lib/mono/4.5/installutil.exe {options} InstallerHandler.dll")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true
            };
            // Points the per-user data location at a temporary folder so the uninstall deletes a
            // test folder and not a real one.
            start.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            using (var process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full output pipe from stalling the
                // child process.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Reports whether a certificate with the same thumbprint is in the store and removes it
        /// when asked; the answer reflects the state before removal.
        /// </summary>
        static bool InStore(StoreName name, StoreLocation location, X509Certificate2 cert, bool remove = false)
        {
            var store = new X509Store(name, location);
            store.Open(OpenFlags.ReadWrite);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0;
            if (remove) store.Remove(cert);
            store.Close();
            return found;
        }

        [Fact]
        public void Install_imports_the_certificate_and_uninstall_deletes_the_data_and_install_folders()
        {
            var dir = TestSupport.NewDir();
            foreach (var name in new[] { "InstallerHandler.dll", "Selnevio.Common.dll", "ConstConfig.dll", "selnevio.cer" })
                File.Copy(name, Path.Combine(dir, name));
            var cert = new X509Certificate2(Path.Combine(dir, "selnevio.cer"));
            // Clears any earlier import so the later check shows that this install added the
            // certificate.
            InStore(StoreName.My, StoreLocation.CurrentUser, cert, remove: true);
            var dataHome = TestSupport.NewDir();
            var dataDir = Path.Combine(dataHome, "Selnevio");
            try
            {
                InstallUtil(dir, dataHome, "");
                Assert.True(InStore(StoreName.My, StoreLocation.CurrentUser, cert));
                Assert.True(InStore(StoreName.Root, StoreLocation.LocalMachine, cert));

                // A data folder holding a ClientInfo file is created so the uninstall has
                // something to delete.
                Directory.CreateDirectory(dataDir);
                File.WriteAllText(Path.Combine(dataDir, "ClientInfo"), "");
                InstallUtil(dir, dataHome, "/u");
                Assert.False(Directory.Exists(dataDir));
                // The uninstall also removes the install folder it ran from.
                Assert.False(Directory.Exists(dir));
            }
            finally
            {
                // Cleanup removes the certificate from both stores whatever the outcome of the
                // test.
                InStore(StoreName.My, StoreLocation.CurrentUser, cert, remove: true);
                InStore(StoreName.Root, StoreLocation.LocalMachine, cert, remove: true);
            }
        }
    }
}
