using System.Net;

namespace Kingdee.BOS.IBPM.ServiceHandler
{
    /// <summary>
    /// Http请求结果
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// 返回状态码
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// 状态描述（出现异常时为异常信息）
        /// </summary>
        public string StatusDescription { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public string ResultString { get; set; }

        /// <summary>
        /// 请求是否出现异常
        /// </summary>
        public bool IsException { get; set; }
    }
}
