// Starts the stand-in servers on the addresses of App.config (127.0.0.1):
//   mono StubServers.exe <update folder> [new exe version]
// the licence service at <BasicServiceRoot>Selnevio.SystemAuthorization.Api.IAuthorization.svc,
// the update service at <UpdateService>IUpdate.IUpdateSer.svc and its packages at <PackageService>packages/
// (Mono's WCF host keeps the whole port, so the packages have a port of their own).
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using IUpdate;
using Selnevio.SystemAuthorization.Api;

namespace StubServers
{
    public static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: mono StubServers.exe <update folder> [new exe version]");
                return 1;
            }
            string basicRoot = ConfigurationManager.AppSettings["BasicServiceRoot"], updateRoot = ConfigurationManager.AppSettings["UpdateService"],
                packageRoot = ConfigurationManager.AppSettings["PackageService"];
            var folder = Path.GetFullPath(args[0]);
            var packageDir = Path.Combine(Path.GetDirectoryName(folder.TrimEnd('/')), "packages");
            var binding = new BasicHttpBinding() { MaxReceivedMessageSize = int.MaxValue };

            var licence = new ServiceHost(new RefusingAuthorization(), new Uri(basicRoot));
            licence.AddServiceEndpoint(typeof(IAuthorization), binding, typeof(IAuthorization).FullName + ".svc");
            licence.Open();

            var update = new ServiceHost(new FolderUpdateService(folder, packageDir, packageRoot, args.Length > 1 ? Version.Parse(args[1]) : null), new Uri(updateRoot));
            update.AddServiceEndpoint(typeof(IUpdateSer), binding, typeof(IUpdateSer).FullName + ".svc");
            update.Open();

            ServePackages(packageRoot, packageDir);
            Console.WriteLine($"licence service (refuses) at {basicRoot}, update service at {updateRoot} over {folder}, packages at {packageRoot}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Serves the zip files of packageDir at packageRoot + "packages/".
        /// </summary>
        public static HttpListener ServePackages(string packageRoot, string packageDir)
        {
            var packages = new HttpListener();
            packages.Prefixes.Add(packageRoot + "packages/");
            packages.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = packages.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // closed
                    }
                    ThreadPool.QueueUserWorkItem(_ => servePackage(context, packageDir));
                }
            }) { IsBackground = true }.Start();
            return packages;
        }

        private static void servePackage(HttpListenerContext context, string packageDir)
        {
            using (var response = context.Response)
            {
                var file = Path.Combine(packageDir, Path.GetFileName(context.Request.Url.AbsolutePath));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentLength64 = new FileInfo(file).Length;
                using (var stream = File.OpenRead(file))
                {
                    stream.CopyTo(response.OutputStream);
                }
            }
        }
    }
}
