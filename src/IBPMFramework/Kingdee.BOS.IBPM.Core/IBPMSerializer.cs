/*
 * Encodes flow elements and member collections as Base64 of UTF-8 JSON and decodes them back. Both
 * directions share one settings object, so text from SerializeToBase64 round-trips through
 * DeserializeFromBase64.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Kingdee.BOS.IBPM.Core
{
    /// <summary>
    /// 流程元素、参与人集合的序列化：JSON（接口类型的成员带类型名）以UTF-8编码再转为Base64
    /// </summary>
    public class IBPMSerializer
    {
        /// <summary>
        /// Auto writes a $type name only where a value's runtime type differs from its declared
        /// type, which lets interface-typed members come back as their concrete classes.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        /// <summary>
        /// 序列化为Base64字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string SerializeToBase64(object obj)
        {
            string json = JsonConvert.SerializeObject(obj, Settings);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// 从Base64字符串反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="base64"></param>
        /// <returns></returns>
        public T DeserializeFromBase64<T>(string base64)
        {
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
