/*
 * Builds and sends HTTP requests from JSON parameter rows and reads values out of JSON reply text.
 * The three public senders turn their rows into key/value pairs through GetParams, which picks the
 * test or live value. They place those pairs in a form body, a JSON body, the query string or
 * headers. All of them go through Send, which blocks on one shared HttpClient and reports failures
 * in the result instead of throwing. GetJsonTagByKey stands apart and reads one value by a dotted
 * path.
 */
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Kingdee.BOS.IBPM.ServiceHandler
{
    /// <summary>
    /// 调用Http服务帮助类
    /// </summary>
    public static class HttpServiceHelper
    {
        /// <summary>
        /// One client serves every request in the process, so its defaults, such as the timeout,
        /// apply to all calls.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// OAuth2.0获取令牌（客户端凭证模式）：POST表单 grant_type=client_credentials、client_id、client_secret及扩展参数
        /// </summary>
        /// <param name="tokenUrl">令牌URL</param>
        /// <param name="paramsArray">扩展参数（Key、Value、TestValue）</param>
        /// <param name="clientId">客户ID</param>
        /// <param name="clientSecret">客户端密钥</param>
        /// <param name="isTest">是否测试（取测试值）</param>
        /// <returns>请求结果</returns>
        public static HttpResult SendHttpForOAuth2(string tokenUrl, JSONArray paramsArray, string clientId, string clientSecret, bool isTest)
        {
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            form.Add(new KeyValuePair<string, string>("grant_type", "client_credentials"));
            form.Add(new KeyValuePair<string, string>("client_id", clientId));
            form.Add(new KeyValuePair<string, string>("client_secret", clientSecret));
            // Extension rows use the unprefixed Key and Value or TestValue entries and follow the
            // three fixed fields; a row that repeats a fixed name is sent as a second field.
            form.AddRange(GetParams(paramsArray, string.Empty, isTest));

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, tokenUrl);
            request.Content = new FormUrlEncodedContent(form);
            return Send(request);
        }

        /// <summary>
        /// 自定义获取令牌：POST JSON，参数行为JSON的键值
        /// </summary>
        /// <param name="tokenUrl">令牌URL</param>
        /// <param name="paramsArray">参数（Key、Value、TestValue）</param>
        /// <param name="isTest">是否测试（取测试值）</param>
        /// <returns>请求结果</returns>
        public static HttpResult SendHttpForCustomAuth(string tokenUrl, JSONArray paramsArray, bool isTest = true)
        {
            // Here isTest defaults to true, so a call that omits it sends the test values.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, tokenUrl);
            request.Content = CreateJsonContent(GetParams(paramsArray, string.Empty, isTest));
            return Send(request);
        }

        /// <summary>
        /// 按调用http服务参数发送请求：RequestType为请求方式，UrlParams拼到URL，HeadParams为请求头，BodyParams为JSON请求体
        /// </summary>
        /// <param name="serviceJsonObject">调用http服务参数</param>
        /// <param name="isTest">是否测试（取测试值）</param>
        /// <returns>请求结果</returns>
        public static HttpResult SendData(JSONObject serviceJsonObject, bool isTest)
        {
            string requestType = ObjectUtils.GetString(serviceJsonObject.Get("RequestType")).Trim();
            string url = ObjectUtils.GetString(serviceJsonObject.Get("URL")).Trim();
            // A missing array leaves null, which GetParams treats as no rows.
            serviceJsonObject.TryGetValue<JSONArray>("HeadParams", null, out JSONArray headParams);
            serviceJsonObject.TryGetValue<JSONArray>("BodyParams", null, out JSONArray bodyParams);
            serviceJsonObject.TryGetValue<JSONArray>("UrlParams", null, out JSONArray urlParams);

            List<KeyValuePair<string, string>> urlValues = GetParams(urlParams, "Url", isTest);
            if (urlValues.Count > 0)
            {
                // Keys and values are percent-escaped and joined with & or ?, depending on whether
                // the URL already has a query; a URL ending "/a?x=1" with key q and value "a b"
                // becomes "/a?x=1&q=a%20b".
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", urlValues.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            }

            // An empty RequestType means GET; any other text is uppercased and used as the method,
            // so "post" sends POST.
            HttpMethod method = requestType.Length == 0 ? HttpMethod.Get : new HttpMethod(requestType.ToUpperInvariant());
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            List<KeyValuePair<string, string>> bodyValues = GetParams(bodyParams, "Body", isTest);
            // A body is attached only when there is at least one body row.
            if (bodyValues.Count > 0)
            {
                request.Content = CreateJsonContent(bodyValues);
            }
            // Headers are applied after the body exists so that content headers have somewhere to
            // go; a content header given without any body row is dropped.
            foreach (KeyValuePair<string, string> head in GetParams(headParams, "Head", isTest))
            {
                // Content-Type 等属于请求体的头
                if (!request.Headers.TryAddWithoutValidation(head.Key, head.Value) && request.Content != null)
                {
                    // Removing first makes the row's value replace the application/json
                    // Content-Type that StringContent set, instead of sitting beside it.
                    request.Content.Headers.Remove(head.Key);
                    request.Content.Headers.TryAddWithoutValidation(head.Key, head.Value);
                }
            }
            return Send(request);
        }

        /// <summary>
        /// 按路径（以.分隔）获取JSON中的值，不存在或不是JSON时返回空字符串
        /// </summary>
        /// <param name="json">JSON文本</param>
        /// <param name="strKey">路径，如 data.access_token</param>
        /// <returns>路径上的值</returns>
        public static string GetJsonTagByKey(string json, string strKey)
        {
            if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(strKey))
            {
                return string.Empty;
            }
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException)
            {
                return string.Empty;
            }
            // Each dot-separated segment steps into an object by trimmed key or into an array by
            // an in-range index. For {"data":{"list":[{"t":"x"}]}} the path data.list.0.t gives
            // "x", while a missing key, a bad index or a step past a scalar gives an empty string.
            foreach (string key in strKey.Split('.'))
            {
                if (token is JObject obj)
                {
                    token = obj[key.Trim()];
                }
                else if (token is JArray array && int.TryParse(key, out int index) && index >= 0 && index < array.Count)
                {
                    token = array[index];
                }
                else
                {
                    return string.Empty;
                }
            }
            if (token == null || token.Type == JTokenType.Null)
            {
                return string.Empty;
            }
            JValue value = token as JValue;
            // Scalars are written with the invariant culture, so 1.5 gives "1.5" and true gives
            // "True"; objects and arrays come back as compact JSON.
            return value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
        }

        /// <summary>
        /// 发送请求，异常时返回异常信息
        /// </summary>
        private static HttpResult Send(HttpRequestMessage request)
        {
            // Blocks on the async calls. Any exception, including a timeout, sets IsException and
            // stores its message as StatusDescription, leaving StatusCode at its default. An error
            // status such as 404 is not an exception: its code, reason and body are returned
            // normally.
            HttpResult result = new HttpResult();
            try
            {
                // The request is disposed here, so each request message can be sent only once.
                using (request)
                using (HttpResponseMessage response = Client.SendAsync(request).GetAwaiter().GetResult())
                {
                    result.StatusCode = response.StatusCode;
                    result.StatusDescription = response.ReasonPhrase;
                    result.ResultString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                result.IsException = true;
                result.StatusDescription = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 取参数行的键值，测试时取测试值
        /// </summary>
        /// <param name="paramsArray">参数行</param>
        /// <param name="prefix">键名前缀（Head、Body、Url，授权配置参数无前缀）</param>
        /// <param name="isTest">是否测试</param>
        private static List<KeyValuePair<string, string>> GetParams(JSONArray paramsArray, string prefix, bool isTest)
        {
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            if (paramsArray == null)
            {
                return values;
            }
            foreach (JSONObject row in paramsArray)
            {
                // Entry names are the prefix plus Key, and the prefix plus Value or TestValue,
                // e.g. HeadKey with HeadValue live or BodyTestValue under test. string.Empty is
                // passed as the default, and a row with an empty key is still added.
                row.TryGetValue(prefix + "Key", string.Empty, out string key);
                row.TryGetValue(prefix + (isTest ? "TestValue" : "Value"), string.Empty, out string value);
                values.Add(new KeyValuePair<string, string>(key, value));
            }
            return values;
        }

        /// <summary>
        /// 键值对作为JSON请求体
        /// </summary>
        private static StringContent CreateJsonContent(List<KeyValuePair<string, string>> values)
        {
            JSONObject body = new JSONObject();
            // Every value goes into the JSON body as a string, so a row holding 5 is sent as "5".
            values.ForEach(p => body.Put(p.Key, p.Value));
            return new StringContent(KDObjectConverter.SerializeObject(body), Encoding.UTF8, "application/json");
        }
    }
}
