using System;
using System.IO;

namespace Selnevio.Common.Resources
{
    /// <summary>
    /// 本机路径
    /// </summary>
    public static class EnvironmentPath
    {
        /// <summary>
        /// 产品的本地数据目录
        /// </summary>
        public static string LocalDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selnevio");

        /// <summary>
        /// 更新记录文件
        /// </summary>
        public static string UpdateIniPath => Path.Combine(LocalDataPath, "update.ini");
    }
}
