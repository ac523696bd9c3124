/*
 * Appends timestamped lines to a per-day file, logs/yyyy-MM-dd.log, in the working directory. All
 * writes go through the one shared instance returned by Get.
 */
using System;
using System.IO;

namespace LogEx
{
    /// <summary>
    /// 日志：追加写入工作目录下 logs 中当天的文件
    /// </summary>
    public class LogMgr
    {
        private static readonly LogMgr instance = new LogMgr();

        public static LogMgr Get()
        {
            return instance;
        }

        public void Error(Exception exception)
        {
            write("ERROR", exception);
        }

        public void Warn(object message)
        {
            write("WARN", message);
        }

        private void write(string level, object message)
        {
            // Locking the single instance keeps writers in this process from interleaving. The
            // folder is created on every write, so a deleted logs folder is made again.
            lock (this)
            {
                Directory.CreateDirectory("logs");
                File.AppendAllText(Path.Combine("logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
