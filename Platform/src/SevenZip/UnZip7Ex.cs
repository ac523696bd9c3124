/*
 * Extension that extracts every file entry of an archive, opened through SharpCompress, into a
 * folder. It keeps the stored paths, overwrites existing files and reports progress after each
 * file.
 */
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    public static class UnZip7Ex
    {
        /// <summary>
        /// 解压到 targetDir，每解出一个文件报告 (名称, 已解个数, 该文件大小, 总大小)
        /// </summary>
        public static void UnZip7(this string file, string targetDir, Action<string, int, long, long> progress)
        {
            Directory.CreateDirectory(targetDir);
            using (var archive = ArchiveFactory.Open(file))
            {
                // Directory entries are skipped; their folders come into being as files are
                // written with their full paths.
                var entries = archive.Entries.Where(t => !t.IsDirectory).ToList();
                // Sum of all file sizes, passed unchanged on every callback so a caller can add
                // the reported sizes up against it.
                long total = entries.Sum(t => t.Size);
                int count = 0;
                foreach (var entry in entries)
                {
                    entry.WriteToDirectory(targetDir, new ExtractionOptions() { ExtractFullPath = true, Overwrite = true });
                    // The count is raised before the call, so the first report carries 1 and the
                    // last carries the number of files.
                    progress?.Invoke(entry.Key, ++count, entry.Size, total);
                }
            }
        }
    }
}
