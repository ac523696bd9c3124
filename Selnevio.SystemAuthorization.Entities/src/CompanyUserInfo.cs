using System;

namespace Selnevio.SystemAuthorization.Entities
{
   /// <summary>
   /// Flat staff record joined with department data. ZTBS is employment status and Type is a
   /// category, both stored as plain integers. It has no FreeSql attributes, so keys and column
   /// sizes follow FreeSql defaults.
   /// </summary>
   public  class CompanyUserInfo
   {
       /// <summary>
       /// ID
       /// </summary>
       public Int64 ID { get; set; }

       /// <summary>
       /// 企业授权码
       /// </summary>
       public string AuthCode { get; set; }

       /// <summary>
       /// 部门编号
       /// </summary>
       public int DepNo { get; set; }

       /// <summary>
       /// 部门名称
       /// </summary>
       public string DepName { get; set; }

       /// <summary>
       /// 账号
       /// </summary>
       public string Account { get; set; }

       /// <summary>
       /// 工号
       /// </summary>
       public string UserNo { get; set; }

       /// <summary>
       /// 姓名
       /// </summary>
       public string Name { get; set; }

       /// <summary>
       /// 在职状态
       /// </summary>
       public int ZTBS { get; set; }

       /// <summary>
       /// 身份证号
       /// </summary>
       public string Code { get; set; }

       /// <summary>
       /// 电话
       /// </summary>
       public string Phone { get; set; }

       /// <summary>
       /// 类型
       /// </summary>
       public int Type { get; set; }

       /// <summary>
       /// 创建时间
       /// </summary>
       public DateTime? CreateTime { get; set; }


       
   }
}
