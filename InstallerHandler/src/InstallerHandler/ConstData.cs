/*
 * Exposes the local data folder path from EnvironmentPath, which MyInstaller deletes on uninstall.
 */
using Selnevio.Common.Resources;

namespace InstallerHandler
{
    class ConstData
    {
        public static string LocalDataPath
        {
            get
            {
                return EnvironmentPath.LocalDataPath;
            }
        }
        
    }
}
