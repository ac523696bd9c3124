/*
 * Wraps an API payload with a success flag; the constructor defaults to success, so a failure must
 * pass false explicitly.
 */
namespace Selnevio.SystemAuthorization.Entities.WebApi
{
    public class Result<DataT>
    {
        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 返回的数据
        /// </summary>
        public DataT Data { get; set; }

        public Result(DataT data = default(DataT), bool success = true)
        {
            Data = data;
            Success = success;
        }
    }
}
