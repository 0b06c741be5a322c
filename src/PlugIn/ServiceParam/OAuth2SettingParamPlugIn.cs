/*
 * Edits an OAuth 2.0 token-request setting: token URL, the path of the token in the response,
 * expiry time, certification mode, client id and secret, plus an entry grid of extra parameters,
 * each with a key, a value and a test value. SetServiceParaData copies a JSON object onto the
 * fields and creates grid rows, and GetServiceParaData writes the fields back under the same JSON
 * keys. The toolbar's test button sends a token request built from the current values and reports
 * what is found at the configured token path. The save button returns the built parameter to the
 * parent window and closes the form.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.IBPM.ServiceHandler;
using Kingdee.BOS.IBPM.Utils;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    /// <summary>
    /// 获取OAuth2.0授权配置参数
    /// </summary>
    [HotUpdate]
    [System.ComponentModel.Description("智能业务服务参数_OAuth2.0授权配置插件")]
    public class OAuth2SettingParamPlugIn : ServiceParamBasePlugIn
    {
        /// <summary>
        /// Any missing key falls back to an empty string, except Params, which falls back to null.
        /// </summary>
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            //读取地址
            jsonObj.TryGetValue("TokenURL", string.Empty, out string tokenUrl);
            //AccessToken路径
            jsonObj.TryGetValue("TokenPath", string.Empty, out string tokenPath);
            //Token过期时间
            jsonObj.TryGetValue("ExpireTime", string.Empty, out string expireTime);
            //认证方式
            jsonObj.TryGetValue("Certification", string.Empty, out string certification);
            //客户ID
            jsonObj.TryGetValue("ClientID", string.Empty, out string clientId);
            //客户端密钥
            jsonObj.TryGetValue("ClientSecret", string.Empty, out string clientSecret);
            //扩展参数
            jsonObj.TryGetValue("Params", null, out JSONArray paramsArray);

            // Header fields are filled before the grid, so they are set even when Params is empty.
            this.Model.SetValue("FTokenURL", tokenUrl);
            this.Model.SetValue("FTokenPath", tokenPath);
            this.Model.SetValue("FExpireTime", expireTime);
            this.Model.SetValue("FCertification", certification);
            this.Model.SetValue("FClientID", clientId);
            this.Model.SetValue("FClientSecret", clientSecret);
            // A null or empty Params array creates no grid rows.
            if (ListUtils.IsEmpty(paramsArray))
                return;
            // The row index starts at 0 and advances after the last SetValue of each row, so three
            // parameters fill rows 0, 1 and 2 in array order.
            int index = 0;
            Entity paraEntity = this.View.BusinessInfo.GetEntity("FEntityPara");
            // The foreach casts each array element to JSONObject.
            foreach (JSONObject p in paramsArray)
            {
                p.TryGetValue<string>("Key", string.Empty, out string key);
                p.TryGetValue<string>("Value", string.Empty, out string value);
                p.TryGetValue<string>("TestValue", string.Empty, out string testValue);
                this.Model.CreateNewEntryRow(paraEntity, index);
                this.Model.SetValue("FKey", key, index);
                this.Model.SetValue("FValue", value, index);
                this.Model.SetValue("FTestValue", testValue, index++);
            }
        }

        public override JSONObject GetServiceParaData()
        {
            var paramsArray = new JSONArray();
            // Grid rows are read through the entity's data objects, using the property names Key,
            // Value and TestValue rather than the field keys.
            var entityDataObject = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty(entityDataObject))
            {
                entityDataObject.ToList().ForEach(k =>
                {
                    string key = ObjectUtils.Object2String(k["Key"]);
                    string value = ObjectUtils.Object2String(k["Value"]);
                    string testValue = ObjectUtils.Object2String(k["TestValue"]);
                    // A row with a blank key is dropped, so an empty grid row never reaches the
                    // saved JSON; value and test value may be empty.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                        return;
                    var jsonObject = new JSONObject();
                    jsonObject.Put("Key", key);
                    jsonObject.Put("Value", value);
                    jsonObject.Put("TestValue", testValue);
                    paramsArray.Add(jsonObject);
                });
            }

            // Header values are put as the model returns them, without converting them to strings.
            JSONObject json = new JSONObject();
            json.Put("TokenURL", this.Model.GetValue("FTokenURL"));
            json.Put("TokenPath", this.Model.GetValue("FTokenPath"));
            json.Put("ExpireTime", this.Model.GetValue("FExpireTime"));
            json.Put("Certification", this.Model.GetValue("FCertification"));
            json.Put("ClientID", this.Model.GetValue("FClientID"));
            json.Put("ClientSecret", this.Model.GetValue("FClientSecret"));
            json.Put("Params", paramsArray);
            return json;
        }

        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        /// <summary>
        /// Keys compare case-insensitively. tbTest is handled first, and any key other than tbTest
        /// or tbSave is ignored.
        /// </summary>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            string barItemKey = e.BarItemKey;

            if (StringUtils.EqualsIgnoreCase(barItemKey, "tbTest"))
            {
                this.RunTest();
                return;
            }
            if (!StringUtils.EqualsIgnoreCase(barItemKey, "tbSave"))
                return;

            string serviceParam = this.GetServiceParam();
            // A blank result leaves the form open and returns nothing to the parent.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(serviceParam))
                return;

            // The value is returned before Close so that the parent receives it from this
            // still-open view.
            this.View.ReturnToParentWindow(serviceParam);
            this.View.Close();
        }

        private void RunTest()
        {
            string tokenUrl = ObjectUtils.GetString(this.Model.GetValue("FTokenURL"));
            string clientID = ObjectUtils.GetString(this.Model.GetValue("FClientID"));
            string clientSecret = ObjectUtils.GetString(this.Model.GetValue("FClientSecret"));
            // Only the URL is required here; an empty client id or secret is passed on as an empty
            // string.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenUrl))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("URL不能为空！", "00222901030038770", SubSystemType.WF), "");
                return;
            }
            // Uses the same row filter as GetServiceParaData, so rows with a blank key are left
            // out of the request.
            var paramsArray = new JSONArray();
            var entityDataObject = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty(entityDataObject))
            {
                entityDataObject.ToList().ForEach(k =>
                {
                    string key = ObjectUtils.Object2String(k["Key"]);
                    string value = ObjectUtils.Object2String(k["Value"]);
                    string testValue = ObjectUtils.Object2String(k["TestValue"]);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                        return;
                    var jsonObject = new JSONObject();
                    jsonObject.Put("Key", key);
                    jsonObject.Put("Value", value);
                    jsonObject.Put("TestValue", testValue);
                    paramsArray.Add(jsonObject);
                });
            }
            // The request carries the grid parameters along with the client id and secret read
            // above.
            HttpResult httpResult = HttpServiceHelper.SendHttpForOAuth2(tokenUrl, paramsArray, clientID, clientSecret, true);
            // When the request raised an exception, its status description is shown as an error
            // and nothing else is reported.
            if (httpResult.IsException)
            {
                this.View.ShowErrMessage(httpResult.StatusDescription, "");
                return;
            }

            // Only a 200 OK response is searched for a token; any other status shows its code and
            // the raw body instead.
            if (httpResult.StatusCode == HttpStatusCode.OK)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(httpResult.ResultString))
                {
                    this.View.ShowMessage(ResManager.LoadKDString("返回结果为空！", "00222901030039270", SubSystemType.WF));
                    return;
                }

                // The message starts as a not-found text that carries the whole body. It is
                // replaced by a success text when GetJsonTagByKey returns a non-blank value for
                // the token path; for example, a path of access_token that yields "abc" shows that
                // path together with "abc".
                string msg = string.Format(ResManager.LoadKDString("获取状态值为空，返回结果：{0}", "00222901030039271", SubSystemType.WF), httpResult.ResultString);
                string tokenPath = ObjectUtils.GetString(this.Model.GetValue("FTokenPath"));
                string tokenValue = HttpServiceHelper.GetJsonTagByKey(httpResult.ResultString, tokenPath);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tokenValue))
                    msg = string.Format(ResManager.LoadKDString("测试成功，返回结果{0}：{1}", "00222901030039272", SubSystemType.WF), tokenPath, tokenValue);
                this.View.ShowMessage(msg);
            }
            else
            {
                this.View.ShowMessage(string.Format(ResManager.LoadKDString("返回状态码：{0}；返回结果：{1}", "00222901030039273", SubSystemType.WF), httpResult.StatusCode, httpResult.ResultString));
            }
        }
    }
}
