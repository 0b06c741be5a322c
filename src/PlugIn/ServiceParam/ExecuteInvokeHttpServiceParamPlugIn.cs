/*
 * Maps a service-parameter form's header fields and three entry grids (header, body and URL
 * parameters) to and from a JSON object, and lets the user test the configured HTTP call from the
 * toolbar. GetServiceParaData reads the model into JSON under fixed keys, and SetServiceParaData
 * reads the same keys back, so the two must change together. A test run first fetches a token when
 * the auth type is "1" (OAuth2) or "2" (custom). It then appends the token as an extra row to the
 * parameter array picked by the token position, resolves placeholders in every test value, and
 * sends the request through HttpServiceHelper. Saving clears the token cache for the current
 * database, and the auth-setting field is edited in a modal form chosen by the auth type.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.IBPM.ServiceHandler;
using Kingdee.BOS.IBPM.Utils;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;

namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 智能业务服务参数_调用http服务参数插件
    /// </summary>
    [Description("智能业务服务参数_调用http服务参数插件"), HotUpdate]
    public class ExecuteInvokeHttpServiceParamPlugIn : ServiceParamBasePlugIn
    {
        #region 重写方法

        /// <summary>
        /// 获取插件参数JSON对象
        /// </summary>
        /// <returns>获取插件参数JSON对象</returns>
        public override JSONObject GetServiceParaData()
        {
            // The property names written here are the same names SetServiceParaData reads, so
            // renaming one on only one side leaves that field blank when the parameters are
            // reloaded. The header values are stored as the raw model values, not converted to
            // strings.
            JSONObject jsonObj = new JSONObject();

            // 业务参数
            jsonObj.Put("RequestType", this.Model.GetValue("FRequestType"));
            jsonObj.Put("URL", this.Model.GetValue("FURL"));
            jsonObj.Put("AuthType", this.Model.GetValue("FAuthType"));
            jsonObj.Put("AuthSetting", this.Model.GetValue("FAuthSetting"));
            jsonObj.Put("TokenKey", this.Model.GetValue("FTokenKey"));
            jsonObj.Put("TokenPosition", this.Model.GetValue("FTokenPosition"));
            jsonObj.Put("StatePath", this.Model.GetValue("FStatePath"));
            jsonObj.Put("SuccessCode", this.Model.GetValue("FSuccessCode"));
            jsonObj.Put("PluginClass", this.Model.GetValue("FPluginClass"));
            // Each grid becomes a JSONArray of objects whose property names are the tuple items,
            // for example {"HeadKey":k,"HeadValue":v,"HeadTestValue":t}. GetParams always returns
            // an array, possibly empty, which the test code relies on when it casts these entries
            // to JSONArray.
            jsonObj.Put("HeadParams", this.GetParams("FEntityHead", Tuple.Create("HeadKey", "HeadValue", "HeadTestValue")));
            jsonObj.Put("BodyParams", this.GetParams("FEntityBody", Tuple.Create("BodyKey", "BodyValue", "BodyTestValue")));
            jsonObj.Put("UrlParams", this.GetParams("FEntityUrlPara", Tuple.Create("UrlKey", "UrlValue", "UrlTestValue")));
            return jsonObj;
        }

        /// <summary>
        /// 获取插件参数描述
        /// <para>（插件实现多语言版）</para>
        /// </summary>
        /// <returns></returns>
        public override string GetServiceParaDescription()
        {
            // Returns no description text for this service type.
            return string.Empty;
        }

        /// <summary>
        /// 显示插件参数JSON对象
        /// </summary>
        /// <param name="jsonObj">插件参数JSON对象</param>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // 业务参数
            string requestType = string.Empty;
            // The string.Empty default is what a missing key yields, so each form field below is
            // set to empty when its key is absent.
            jsonObj.TryGetValue("RequestType", string.Empty, out requestType);
            string url = string.Empty;
            jsonObj.TryGetValue("URL", string.Empty, out url);
            string authType = string.Empty;
            jsonObj.TryGetValue("AuthType", string.Empty, out authType);
            string authSetting = string.Empty;
            jsonObj.TryGetValue("AuthSetting", string.Empty, out authSetting);
            string tokenKey = string.Empty;
            jsonObj.TryGetValue("TokenKey", string.Empty, out tokenKey);
            string tokenPosition = string.Empty;
            jsonObj.TryGetValue("TokenPosition", string.Empty, out tokenPosition);
            string statePath = string.Empty;
            jsonObj.TryGetValue("StatePath", string.Empty, out statePath);
            string successCode = string.Empty;
            jsonObj.TryGetValue("SuccessCode", string.Empty, out successCode);
            string pluginClass = string.Empty;
            jsonObj.TryGetValue("PluginClass", string.Empty, out pluginClass);
            this.Model.SetValue("FRequestType", requestType);
            this.Model.SetValue("FURL", url);
            this.Model.SetValue("FAuthType", authType);
            this.Model.SetValue("FAuthSetting", authSetting);
            this.Model.SetValue("FTokenKey", tokenKey);
            this.Model.SetValue("FTokenPosition", tokenPosition);
            this.Model.SetValue("FStatePath", statePath);
            this.Model.SetValue("FSuccessCode", successCode);
            this.Model.SetValue("FPluginClass", pluginClass);

            // One variable is reused for all three arrays. A missing key gives null, which
            // SetParams treats as empty and skips. Each tuple must match the one used in
            // GetServiceParaData, because SetParams builds the field keys by prefixing "F" to each
            // item.
            JSONArray paramsArray;
            jsonObj.TryGetValue<JSONArray>("HeadParams", null, out paramsArray);
            this.SetParams(paramsArray, "FEntityHead", Tuple.Create("HeadKey", "HeadValue", "HeadTestValue"));

            jsonObj.TryGetValue<JSONArray>("BodyParams", null, out paramsArray);
            this.SetParams(paramsArray, "FEntityBody", Tuple.Create("BodyKey", "BodyValue", "BodyTestValue"));

            jsonObj.TryGetValue<JSONArray>("UrlParams", null, out paramsArray);
            this.SetParams(paramsArray, "FEntityUrlPara", Tuple.Create("UrlKey", "UrlValue", "UrlTestValue"));
        }

        /// <summary>
        /// Handles the save and test toolbar buttons. Every path of the test branch ends by showing
        /// exactly one message and returning.
        /// </summary>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
            {
                // 清空令牌缓存
                string cacheType = "BOS_IBMP_Token";
                // Clearing the "BOS_IBMP_Token" cache for this database on save means no token
                // cached under that type is still held after a save.
                CacheUtil.ClearCache(this.Context.DBId, cacheType);
            }
            else if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbTest"))
            {
                // 服务_URL
                string url = ObjectUtils.GetString(this.Model.GetValue("FURL"));
                // The URL is checked before anything else, so no token request is made without a
                // target URL.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(url))
                {
                    View.ShowErrMessage(ResManager.LoadKDString("URL不能为空！", "00222901030038770", SubSystemType.BOS));
                    return;
                }
                // 服务_参数
                JSONObject serviceJsonObject = this.GetServiceParaData();
                // 授权方式
                string authType = ObjectUtils.GetString(this.Model.GetValue("FAuthType"));
                // Only auth types "1" and "2" fetch a token. Any other value goes straight to the
                // plain request below, with no auth rows added to serviceJsonObject.
                if (authType == "1" || authType == "2")
                {
                    // 授权配置
                    string authSetting = ObjectUtils.GetString(this.Model.GetValue("FAuthSetting"));
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(authSetting))
                    {
                        View.ShowMessage(ResManager.LoadKDString("请先设置授权配置!", "00222901030039274", SubSystemType.BOS));
                        return;
                    }
                    // The field holds JSON text returned by the modal auth form. It has optional
                    // TokenURL, TokenPath and Params keys, plus ClientID and ClientSecret for
                    // OAuth2; absent keys read as an empty string, or as null for Params.
                    JSONObject authSettingJSONObject = JSONObject.Parse(authSetting);
                    // token标识
                    string tokenKey = ObjectUtils.GetString(serviceJsonObject["TokenKey"]);
                    // 授权配置_URL
                    string tokenURL = authSettingJSONObject.ContainsKey("TokenURL") ? ObjectUtils.GetString(authSettingJSONObject["TokenURL"]) : "";
                    // 授权配置_令牌json路径
                    string tokenPath = authSettingJSONObject.ContainsKey("TokenPath") ? ObjectUtils.GetString(authSettingJSONObject["TokenPath"]) : "";
                    // 授权配置_参数
                    JSONArray @params = authSettingJSONObject.ContainsKey("Params") ? authSettingJSONObject["Params"] as JSONArray : null;

                    // 授权配置_URL是否为空
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenURL))
                    {
                        // The checks run in the order token URL, token path, token key, and the
                        // first blank one stops the test with its own message.
                        View.ShowMessage(ResManager.LoadKDString("授权配置-令牌URL不能为空!", "00222901030039275", SubSystemType.BOS));
                        return;
                    }
                    // 授权配置_令牌json路径是否为空
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenPath))
                    {
                        View.ShowMessage(ResManager.LoadKDString("授权配置-令牌路径不能为空!", "00222901030039276", SubSystemType.BOS));
                        return;
                    }
                    // token标识是否为空
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenKey))
                    {
                        View.ShowMessage(ResManager.LoadKDString("令牌标识不能为空!", "00222901030039277", SubSystemType.BOS));
                        return;
                    }
                    #region OAuth2

                    HttpResult tokenHttpResult = null;
                    if (authType == "1")
                    {
                        string clientId = authSettingJSONObject.ContainsKey("ClientID") ? ObjectUtils.GetString(authSettingJSONObject["ClientID"]) : "";
                        string clientSecret = authSettingJSONObject.ContainsKey("ClientSecret") ? ObjectUtils.GetString(authSettingJSONObject["ClientSecret"]) : "";
                        // OAuth2 passes the client id and secret along with the token URL and the
                        // extra parameters from the auth setting.
                        tokenHttpResult = HttpServiceHelper.SendHttpForOAuth2(tokenURL, @params, clientId, clientSecret, false);
                    }

                    #endregion

                    #region 自定义

                    else
                    {
                        // The custom auth path sends only the token URL and the configured
                        // parameters.
                        tokenHttpResult = HttpServiceHelper.SendHttpForCustomAuth(tokenURL, @params, false);
                    }

                    #endregion

                    // 认证是否出错
                    if (tokenHttpResult.IsException)
                    {
                        // The exception flag is checked before the status code, so a failed call
                        // shows its status description as an error instead of a status message.
                        View.ShowErrMessage(tokenHttpResult.StatusDescription, "");
                        return;
                    }
                    // Only 200 OK counts as a successful token call. Any other code, for example
                    // 401 or 201, goes to the else branch, which shows the code and the response
                    // body.
                    if (tokenHttpResult.StatusCode == HttpStatusCode.OK)
                    {
                        // 认证成功
                        // 判断认证结果返回数据是否为空
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenHttpResult.ResultString))
                        {
                            View.ShowMessage(ResManager.LoadKDString("认证结果返回为空！", "00222901030039278", SubSystemType.BOS));
                            return;
                        }
                        // 获取结果中的令牌标识
                        string tokenValue = HttpServiceHelper.GetJsonTagByKey(tokenHttpResult.ResultString, tokenPath);
                        // GetJsonTagByKey reads the value at tokenPath out of the response text.
                        // If nothing is found, the whole response is shown so the path can be
                        // corrected.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenValue))
                        {
                            View.ShowMessage(string.Format(ResManager.LoadKDString("根据令牌路径获取令牌信息为空，返回结果:{0}", "00222901030039279", SubSystemType.BOS), tokenHttpResult.ResultString));
                            return;
                        }
                        // OAuth2类型需要加Bearer
                        if (authType == "1")
                        {
                            // For example, a token value abc becomes "Bearer abc". Custom auth
                            // tokens are used unchanged.
                            tokenValue = $"Bearer {tokenValue}";
                        }
                        // TokenPosition "0" adds the token as a header row, "1" as a body row and
                        // "2" as a URL row. Any other value adds it nowhere, but the request is
                        // still sent.
                        switch (ObjectUtils.GetString(serviceJsonObject["TokenPosition"]))
                        {
                            case "0":

                                // Head集合中添加 
                                JSONObject headReq = new JSONObject();
                                headReq.Put("HeadKey", tokenKey);
                                headReq.Put("HeadValue", tokenValue);
                                // Both the value and the test value hold the token, so the row
                                // looks like a user-entered one and also goes through placeholder
                                // resolution below.
                                headReq.Put("HeadTestValue", tokenValue);
                                ((JSONArray)serviceJsonObject["HeadParams"]).Add(headReq);
                                break;
                            case "1":

                                // Body集合中添加
                                JSONObject bodyReq = new JSONObject();
                                bodyReq.Put("BodyKey", tokenKey);
                                bodyReq.Put("BodyValue", tokenValue);
                                bodyReq.Put("BodyTestValue", tokenValue);
                                ((JSONArray)serviceJsonObject["BodyParams"]).Add(bodyReq);
                                break;
                            case "2":

                                // URL集合中添加 
                                JSONObject urlReq = new JSONObject();
                                urlReq.Put("UrlKey", tokenKey);
                                urlReq.Put("UrlValue", tokenValue);
                                urlReq.Put("UrlTestValue", tokenValue);
                                ((JSONArray)serviceJsonObject["UrlParams"]).Add(urlReq);
                                break;
                            default: break;
                        }
                    }
                    else
                    {
                        // A non-200 token response stops the test before the service itself is
                        // called.
                        View.ShowMessage(string.Format(ResManager.LoadKDString("认证出错，返回状态码：{0}；返回结果：{1}", "00222901030039280", SubSystemType.BOS), tokenHttpResult.StatusCode, tokenHttpResult.ResultString));
                        return;
                    }
                }

                #region 普通请求

                // Placeholders are resolved only in the test values, and only after any token row
                // has been appended. The changes go into serviceJsonObject in place, not into the
                // grid, so the saved configuration keeps its unresolved text.
                this.SetDynamicTextValue(serviceJsonObject, "HeadParams", "HeadTestValue");
                this.SetDynamicTextValue(serviceJsonObject, "BodyParams", "BodyTestValue");
                this.SetDynamicTextValue(serviceJsonObject, "UrlParams", "UrlTestValue");

                // 发送Http测试请求
                HttpResult httpResult = HttpServiceHelper.SendData(serviceJsonObject, true);
                // As with the token call, a failed request is reported as an error before the
                // status code is looked at.
                if (httpResult.IsException)
                {
                    View.ShowErrMessage(httpResult.StatusDescription, "");
                    return;
                }

                if (httpResult.StatusCode == HttpStatusCode.OK)
                {
                    // 判断返回结果是否为空
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(httpResult.ResultString))
                    {
                        // A 200 response with an empty or whitespace body is reported as empty
                        // rather than as a success.
                        View.ShowMessage(ResManager.LoadKDString("返回结果为空！", "00222901030039270", SubSystemType.BOS));
                        return;
                    }

                    string statePath = ObjectUtils.GetString(serviceJsonObject["StatePath"]);
                    // With no state path configured, any non-empty 200 response counts as a
                    // successful test.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(statePath))
                    {
                        View.ShowMessage(string.Format(ResManager.LoadKDString("测试成功，返回结果：{0}", "00222901030039281", SubSystemType.BOS), httpResult.ResultString));
                        return;
                    }

                    string successCode = ObjectUtils.GetString(serviceJsonObject["SuccessCode"]);
                    // The value at statePath in the response is compared with the configured
                    // success code.
                    string jsonTagValue = HttpServiceHelper.GetJsonTagByKey(httpResult.ResultString, statePath);

                    // The comparison ignores case, so a success code "true" matches a returned
                    // "True". A missing tag compares its empty or null text against the code.
                    if (StringUtils.EqualsIgnoreCase(successCode, jsonTagValue))
                    {
                        View.ShowMessage(string.Format(ResManager.LoadKDString("测试成功，返回结果{0}={1}", "00222901030039282", SubSystemType.BOS), statePath, jsonTagValue));
                        return;
                    }
                    else
                    {
                        View.ShowMessage(string.Format(ResManager.LoadKDString("测试失败，{0}={1}，返回结果：{2}", "00222901030039283", SubSystemType.BOS), statePath, jsonTagValue, httpResult.ResultString));
                        return;
                    }
                }
                else
                {
                    // Any status other than 200 is shown with its code and body.
                    View.ShowMessage(string.Format(ResManager.LoadKDString("返回状态码：{0}；返回结果：{1}", "00222901030039273", SubSystemType.BOS), httpResult.StatusCode, httpResult.ResultString));
                    return;
                }

                #endregion
            }
        }
        /// <summary>
        /// 输出基础资料F7控件　过滤方法
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // Only the auth-setting field gets a custom selector. Other F7 fields keep their
            // default behaviour.
            if (!StringUtils.EqualsIgnoreCase(e.FieldKey, "FAuthSetting"))
            {
                return;
            }
            // Auth type "1" opens the OAuth2 setting form and "2" the custom auth form. Any other
            // type returns without opening a form.
            object fieldValue = this.View.Model.GetValue("FAuthType");
            string formId;
            switch (ObjectUtils.GetString(fieldValue))
            {
                case "1": formId = "IBPM_SrvParamOAuth2"; break;
                case "2": formId = "IBPM_SrvParamCustomAuth"; break;
                default: return;
            }
            DynamicFormShowParameter showParameter = new DynamicFormShowParameter();//动态表单
            showParameter.FormId = formId;
            // The current setting text is passed as "ServicePara" so the modal form can start from
            // the saved values.
            showParameter.CustomParams.Add("ServicePara", ObjectUtils.GetString(this.Model.GetValue("FAuthSetting")));
            //以模态方式打开
            showParameter.OpenStyle.ShowType = ShowType.Modal;
            this.View.ShowForm(showParameter,
                (result) =>
                {
                    //如果传回来结果
                    if (result.ReturnData != null)
                    {
                        // The field is only written when the form returns data, so closing the
                        // form without a result leaves the current setting unchanged.
                        this.Model.SetValue("FAuthSetting", result.ReturnData);//关闭时，提交给返回赋值给基础资料
                        return;
                    }
                });
        }
        #endregion
        #region 私有方法

        /// <summary>
        /// 根据单据头 关键字字段值，返回 键值对的 参数
        /// </summary>
        /// <param name="entityKey">实体Key</param>
        /// <param name="fieldKey">字段Key</param>
        /// <returns></returns>
        private JSONArray GetParams(string entityKey, Tuple<string, string, string> fieldKey)
        {
            // A new array is built on every call, so callers get an empty array, never null, when
            // the grid has no rows.
            JSONArray paramsArray = new JSONArray();

            DynamicObjectCollection dynamicObjectCollection = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity(entityKey));
            if (!ListUtils.IsEmpty(dynamicObjectCollection))
            {
                dynamicObjectCollection.ToList().ForEach(m =>
                {
                    string paramKey = ObjectUtils.Object2String(m[fieldKey.Item1]);
                    string paramValue = ObjectUtils.Object2String(m[fieldKey.Item2]);
                    string paramTestValue = ObjectUtils.Object2String(m[fieldKey.Item3]);
                    // Rows with a blank key are dropped, while blank values and test values are
                    // kept. For example, rows (a,1,x) and ("",2,y) produce a single element.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paramKey))
                    {
                        JSONObject param = new JSONObject();
                        param.Put(fieldKey.Item1, paramKey);
                        param.Put(fieldKey.Item2, paramValue);
                        param.Put(fieldKey.Item3, paramTestValue);
                        paramsArray.Add(param);
                    }
                });
            }
            return paramsArray;
        }

        /// <summary>
        /// 设置键值对的参数
        /// </summary>
        /// <param name="paramsArray">键值对参数</param>
        /// <param name="entityKey">实体Key</param>
        /// <param name="fieldKey">字段Key</param>
        private void SetParams(JSONArray paramsArray, string entityKey, Tuple<string, string, string> fieldKey)
        {
            // A null or empty array leaves the grid untouched.
            if (ListUtils.IsEmpty(paramsArray))
            {
                return;
            }

            int rowIndex = 0;
            Entity entity = View.BusinessInfo.GetEntity(entityKey);
            foreach (JSONObject param in paramsArray)
            {
                param.TryGetValue(fieldKey.Item1, string.Empty, out string paramKey);
                param.TryGetValue(fieldKey.Item2, string.Empty, out string paramValue);
                param.TryGetValue(fieldKey.Item3, string.Empty, out string paramTestValue);
                // Rows are created at index 0, 1, 2 and so on, in array order, and existing rows
                // are not removed first. Field keys are "F" plus the property name, so "HeadKey"
                // is written to "FHeadKey".
                this.Model.CreateNewEntryRow(entity, rowIndex);
                this.Model.SetValue($"F{fieldKey.Item1}", paramKey, rowIndex);
                this.Model.SetValue($"F{fieldKey.Item2}", paramValue, rowIndex);
                // rowIndex is only incremented after the third value is set, so all three values
                // go into the same row.
                this.Model.SetValue($"F{fieldKey.Item3}", paramTestValue, rowIndex++);
            }
        }

        /// <summary>
        /// 获取实体数据
        /// </summary>
        /// <param name="entryKey">分组实体key</param>
        /// <param name="key"></param>
        /// <param name="testValueKey"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetEntryData(string entryKey, string key, string testValueKey)
        {
            // Builds a map from each non-blank key to its test value. Dictionary.Add throws on a
            // duplicate key, so two rows with the same key make this throw.
            Dictionary<string, string> keyValue = new Dictionary<string, string>();
            DynamicObjectCollection dynamicObjectCollection = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity(entryKey));

            if (!ListUtils.IsEmpty(dynamicObjectCollection))
            {
                dynamicObjectCollection.ToList().ForEach(m =>
                {
                    string paramKey = ObjectUtils.Object2String(m[key]);
                    string paramTestValue = ObjectUtils.Object2String(m[testValueKey]);

                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paramKey))
                    {
                        keyValue.Add(paramKey, paramTestValue);
                    }
                });
            }
            return keyValue;
        }

        /// <summary>
        /// 解析占位符，重新设置值
        /// </summary>
        /// <param name="serviceJsonObject">服务的JSONObject</param>
        /// <param name="paramsKey">参数(Head,Body,Url)保存的Key</param>
        /// <param name="valueKey">参数(Head,Body,Url)中，值的Key</param>
        private void SetDynamicTextValue(JSONObject serviceJsonObject, string paramsKey, string valueKey)
        {
            // 如果没有这个key,直接返回
            if (!serviceJsonObject.ContainsKey(paramsKey))
            {
                // A missing parameter key is not an error; that group is simply left as is.
                return;
            }

            // The "as" cast yields null when the entry is not a JSONArray, and that case, like an
            // empty array, is skipped.
            JSONArray jsonArray = serviceJsonObject[paramsKey] as JSONArray;
            if (jsonArray != null && jsonArray.Count > 0)
            {
                foreach (Dictionary<string, object> currJson in jsonArray)
                {
                    // Each element's test value is run through ResolveParameterText and written
                    // back into the same element, so SendData receives the resolved text.
                    string testValue = ObjectUtils.GetString(currJson[valueKey]);
                    // 替换字符
                    testValue = DynamicParsingUtils.ResolveParameterText(testValue);
                    currJson[valueKey] = testValue;
                }
            }
        }
        #endregion
    }
}
