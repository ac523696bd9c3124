/*
 * Reads and writes key=value lines in an ini-style text file. Each call re-reads the whole file,
 * and each write rewrites it whole. Section names and keys match case-insensitively, and
 * surrounding spaces are ignored. One static lock is shared by every instance, so calls in this
 * process run one at a time whatever their path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevio.Common.Resources
{
    /// <summary>
    /// ini 文件读写
    /// </summary>
    public class IniClass
    {
        private readonly string path;
        private static readonly object fileLock = new object();

        public IniClass(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// 读取值，没有时返回空字符串
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            lock (fileLock)
            {
                var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
                var i = find(lines, section, key);
                // The value is everything after the first '=', trimmed, so "a = b=c" gives "b=c".
                // A missing file, section or key gives an empty string.
                return i < 0 ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// 写入值，没有该节时新增
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            lock (fileLock)
            {
                var lines = (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).ToList();
                var i = find(lines, section, key);
                if (i >= 0)
                {
                    // The line is rebuilt from the given key and value, so its old spacing and the
                    // old case of the key are lost.
                    lines[i] = key + "=" + value;
                }
                else
                {
                    var s = lines.FindIndex(l => isSection(l, section));
                    if (s < 0)
                    {
                        lines.Add("[" + section + "]");
                        s = lines.Count - 1;
                    }
                    // A new key goes right after its section header, so keys added later come
                    // before earlier ones. A missing section is appended at the end of the file.
                    lines.Insert(s + 1, key + "=" + value);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllLines(path, lines);
            }
        }

        private static bool isSection(string line, string section)
        {
            return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        private static int find(IList<string> lines, string section, string key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                // Any line starting with '[' ends the current section, even a malformed header.
                // Keys before the first header never match.
                if (line.StartsWith("["))
                {
                    inSection = isSection(line, section);
                }
                else if (inSection && line.Contains("=")
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
