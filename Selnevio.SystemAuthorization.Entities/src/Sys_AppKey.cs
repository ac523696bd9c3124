/*
 * Maps an app key with an optional expiry; FreeSql is told not to create or alter this table.
 */
using FreeSql.DataAnnotations;
using System;

namespace Selnevio.SystemAuthorization.Entities
{
    [Table(DisableSyncStructure = true)]
    /// <summary>
    /// app秘钥表
    /// </summary>
    public class Sys_AppKey
    {
        /// <summary>
        /// 秘钥
        /// </summary>
        [Column(DbType = "varchar(MAX)")]
        public virtual string Key { get; set; }


        /// <summary>
        /// 时间
        /// </summary>
        [Column(DbType = "date")]
        public virtual DateTime? OutDate { get; set; }


        /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsValid
        {
            get
            {
                // With no expiry the key is valid. Otherwise it is valid only while the date is
                // after local now, so with a date column it lapses as that day starts.
                if(OutDate != null)
                    return OutDate > DateTime.Now ? true : false;

                return true;
            }
        }
    }
}
