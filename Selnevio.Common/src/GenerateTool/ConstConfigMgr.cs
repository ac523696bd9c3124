/*
 * Resolves a named setting. A non-blank appSettings entry of the same name wins. Otherwise the two
 * known names fall back to ServiceConfig values, and any other name gives null.
 */
using System.Configuration;
using ConstConfig;

namespace GenerateTool
{
    public static class ConstName
    {
        public const string BasicServiceRoot = "BasicServiceRoot";
    }

    /// <summary>
    /// 常量配置：程序配置（appSettings）中同名的值优先，否则取 ServiceConfig 中的地址
    /// </summary>
    public static class ConstConfigMgr
    {
        public static string GetConst(string name)
        {
            var value = ConfigurationManager.AppSettings[name];
            if (!string.IsNullOrWhiteSpace(value)) return value;
            switch (name)
            {
                case ConstName.BasicServiceRoot: return ServiceConfig.Host;
                case "UpdateService": return ServiceConfig.UpdateService;
                default: return null;
            }
        }
    }
}
