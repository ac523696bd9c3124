/*
 * Shared constants and a WCF service contract through which a client fetches a server version
 * time, a file-to-hash map and a package for chosen files; the keyed Ser operations replace the
 * obsolete parameterless ones.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace IUpdate
{
    public class ComData
    {
        /// <summary>
        /// Millisecond precision, e.g. MinVersion formats as "2000-01-01 00:00:00.000".
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Earliest version time, fixed as UTC.
        /// </summary>
        public static readonly DateTime MinVersion = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const string DELETED = "DELETED";  // 服务端打包时，增加的更新信息，表明要删除客户端上的某个文件

        [Obsolete]
        public const string BasePackageName = "BasePackage.zip";
    }


    [ServiceContract]
    public interface IUpdateSer
    {
        [OperationContract, Obsolete]
        DateTime GetVersion();

        [OperationContract, Obsolete]
        Dictionary<string, string> GetFilesHash();

        [OperationContract, Obsolete]
        KeyValuePair<string, string>
            GetPackage(string[] files);

        /// <summary>
        /// Keyed counterpart of GetVersion; lastUpdateTime and depNo are nullable, so callers may
        /// omit them.
        /// </summary>
        [OperationContract]
        DateTime GetVersionSer(string key, string version, 
            DateTime? lastUpdateTime, // Note:：获取的本地文件记录表时的上次更新日期，服务器可根据此判断哪些文件要更新
            string authCode, int? depNo,
            string clientId
            , bool isStart
            );

        [OperationContract]
        Dictionary<string, string> GetFilesHashSer(string key);

        [OperationContract]
        KeyValuePair<string, string>
            GetPackageSer(string key, string[] files);

        /// <summary>
        /// authCode and depNo default to null when not passed.
        /// </summary>
        [OperationContract]
        string GetExeNewVersion(string oldVersion,
            string authCode = null, int? depNo = null
            );
    }
}
