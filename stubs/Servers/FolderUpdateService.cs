// Stand-in for the update server (IUpdate.IUpdateSer), which can't be had here. It serves the files
// of <folder>/<client key>: the version is the newest file time, the hashes are UpdateEx's, and a
// package is a zip of the asked files, written under <folder>/../packages and served over HTTP by
// Program at rootUri. GetExeNewVersion answers a download URL when the version given on the command line is newer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using IUpdate;
using Selnevio.Common.Resources;

namespace StubServers
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class FolderUpdateService : IUpdateSer
    {
        private readonly string folder;
        private readonly string packageDir;
        private readonly string rootUri;
        private readonly Version newExeVersion;

        public FolderUpdateService(string folder, string packageDir, string rootUri, Version newExeVersion)
        {
            this.folder = folder;
            this.packageDir = packageDir;
            this.rootUri = rootUri;
            this.newExeVersion = newExeVersion;
        }

        private string keyDir(string key) => Path.Combine(folder, key);

        private FileInfo[] files(string key) =>
            Directory.Exists(keyDir(key)) ? new DirectoryInfo(keyDir(key)).GetFiles("*", SearchOption.AllDirectories) : new FileInfo[0];

        public DateTime GetVersionSer(string key, string version, DateTime? lastUpdateTime, string authCode, int? depNo, string clientId, bool isStart)
        {
            var all = files(key);
            return all.Length == 0 ? ComData.MinVersion.AddDays(-1) : all.Max(t => t.LastWriteTimeUtc);
        }

        public Dictionary<string, string> GetFilesHashSer(string key) =>
            files(key).ToDictionary(t => t.FullName.GetRelativePath(keyDir(key), StringComparison.Ordinal), UpdateEx.GetHashBase64String);

        public KeyValuePair<string, string> GetPackageSer(string key, string[] files)
        {
            Directory.CreateDirectory(packageDir);
            var name = Guid.NewGuid().ToString("N") + ".zip";
            var package = Path.Combine(packageDir, name);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    var path = Path.GetFullPath(Path.Combine(keyDir(key), file));
                    if (!path.StartsWith(Path.GetFullPath(keyDir(key)))) throw new FaultException("文件不在更新目录中：" + file);
                    zip.CreateEntryFromFile(path, file.Replace('\\', '/'));
                }
            }
            return new KeyValuePair<string, string>(rootUri + "packages/" + name, UpdateEx.GetHashBase64String(new FileInfo(package)));
        }

        public string GetExeNewVersion(string oldVersion, string authCode = null, int? depNo = null)
        {
            return newExeVersion != null && Version.TryParse(oldVersion, out var old) && newExeVersion > old
                ? rootUri + "download/Platform-" + newExeVersion + ".exe" : null;
        }

        public DateTime GetVersion() => throw new NotSupportedException();
        public Dictionary<string, string> GetFilesHash() => throw new NotSupportedException();
        public KeyValuePair<string, string> GetPackage(string[] files) => throw new NotSupportedException();
    }
}
