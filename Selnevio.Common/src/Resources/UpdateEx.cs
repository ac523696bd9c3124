/*
 * Helpers for updating files. GetUpdateFile compares local files with the server's map of relative
 * path to Base64 MD5, which GetHashBase64String computes, and reports the files to fetch.
 * DownloadFile streams a URL to disk and reports progress. GetRelativePath turns full paths into
 * keys of that map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Selnevio.Common.Resources
{
    /// <summary>
    /// 更新用的文件比较、下载与校验
    /// </summary>
    public static class UpdateEx
    {
        /// <summary>
        /// 与服务端的 相对路径 -> 哈希 比较：本地缺失或不同的文件值为 null，读不了的文件值为错误信息
        /// </summary>
        public static Dictionary<string, string> GetUpdateFile(Dictionary<string, string> files)
        {
            var rlt = new Dictionary<string, string>();
            foreach (var file in files)
            {
                try
                {
                    var local = new FileInfo(file.Key);
                    // Keys are resolved against the working directory. The hash is computed only
                    // for existing files. Only missing or changed files enter the result, so an
                    // empty result means nothing needs updating.
                    if (!local.Exists || GetHashBase64String(local) != file.Value)
                    {
                        rlt[file.Key] = null;
                    }
                }
                catch (Exception exc)
                {
                    // A file that cannot be read is still listed, but with a message instead of
                    // null, so callers can tell the two cases apart.
                    rlt[file.Key] = file.Key + " 无法读取：" + exc.Message;
                }
            }
            return rlt;
        }

        /// <summary>
        /// 文件的 MD5，Base64 编码
        /// </summary>
        public static string GetHashBase64String(FileInfo file)
        {
            using (var md5 = MD5.Create())
            using (var stream = file.OpenRead())
            {
                return Convert.ToBase64String(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// 下载文件，progress(已收, 总数, 百分比)；收到的字节数与总数相符时返回 true
        /// </summary>
        public static bool DownloadFile(string url, string file, Action<long, long, int> progress)
        {
            using (var response = WebRequest.Create(url).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(file))
            {
                long total = response.ContentLength, received = 0;
                var buffer = new byte[81920];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    // For example, 40960 of 81920 bytes gives 50. When the server sends no length,
                    // ContentLength is -1 and the percentage stays 0.
                    progress?.Invoke(received, total, total > 0 ? (int)(received * 100 / total) : 0);
                }
                // An unknown length always counts as complete. With a known length, a short
                // download returns false.
                return total < 0 || received == total;
            }
        }

        /// <summary>
        /// path 相对于 baseDir 的路径；不在其下时返回完整路径
        /// </summary>
        public static string GetRelativePath(this string path, string baseDir, StringComparison comparison)
        {
            var full = Path.GetFullPath(path);
            // Adding one separator stops /opt/app from matching /opt/application. For example,
            // /opt/app/bin/x.dll with base /opt/app/ gives bin/x.dll.
            var root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return full.StartsWith(root, comparison) ? full.Substring(root.Length) : full;
        }
    }
}
