/*
 * Edits the settings for getting an authorization token from a custom HTTP endpoint: a token URL,
 * the JSON path of the token in the response, an expiry time, and a list of key, value and
 * test-value parameters. SetServiceParaData fills the form fields and the FEntityPara rows from
 * the stored JSON. GetServiceParaData turns them back into JSON with the same property names, so a
 * saved setting reloads the same except that blank-key rows are dropped. The test button sends the
 * current URL and parameters through HttpServiceHelper and reports the outcome, and the save
 * button returns only the serialized JSON to the parent window.
 */
namespace Kingdee.BOS.IBPM.PlugIn.ServiceParam
{
    using Kingdee.BOS;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.IBPM.ServiceHandler;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// 智能业务服务类型参数设置（自定义获取令牌授权）插件
    /// </summary>
    [Description("智能业务服务参数_自定义获取令牌授权配置插件"), HotUpdate]
    public class CustomAuthSettingParamPlugIn : ServiceParamBasePlugIn
    {
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            // Missing properties default to empty strings, so settings absent from the JSON leave
            // their fields empty.
            jsonObj.TryGetValue<string>("TokenURL", string.Empty, out string tokenUrl);
            jsonObj.TryGetValue<string>("TokenPath", string.Empty, out string tokenPath);
            jsonObj.TryGetValue<string>("ExpireTime", string.Empty, out string expireTime);
            jsonObj.TryGetValue<JSONArray>("Params", null, out JSONArray paramsArray);

            this.Model.SetValue("FTokenURL", tokenUrl);
            this.Model.SetValue("FTokenPath", tokenPath);
            this.Model.SetValue("FExpireTime", expireTime);

            // With no parameter array, the entry is left unchanged.
            if (ListUtils.IsEmpty(paramsArray))
            {
                return;
            }
            var rowIndex = 0;
            Entity paraEntity = View.BusinessInfo.GetEntity("FEntityPara");
            foreach (JSONObject p in paramsArray)
            {
                p.TryGetValue<string>("Key", string.Empty, out string key);
                p.TryGetValue<string>("Value", string.Empty, out string value);
                p.TryGetValue<string>("TestValue", string.Empty, out string testValue);
                // rowIndex rises by one per parameter, so two parameters fill rows 0 and 1; the
                // post-increment on the last SetValue moves on only after the row is filled.
                this.Model.CreateNewEntryRow(paraEntity, rowIndex);
                this.Model.SetValue("FKey", key, rowIndex);
                this.Model.SetValue("FValue", value, rowIndex);
                this.Model.SetValue("FTestValue", testValue, rowIndex++);
            }
        }

        public override JSONObject GetServiceParaData()
        {
            JSONArray paramsArray = new JSONArray();

            // Entry data objects are read by property names Key, Value and TestValue, not by the
            // field keys FKey, FValue and FTestValue used when filling rows.
            DynamicObjectCollection objs = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty(objs))
            {
                objs.ToList().ForEach(m =>
                {
                    string key = ObjectUtils.Object2String(m["Key"]);
                    string value = ObjectUtils.Object2String(m["Value"]);
                    string testValue = ObjectUtils.Object2String(m["TestValue"]);
                    // Rows with a blank key are left out of the saved JSON.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                    {
                        JSONObject jsonObject = new JSONObject();
                        jsonObject.Put("Key", key);
                        jsonObject.Put("Value", value);
                        jsonObject.Put("TestValue", testValue);
                        paramsArray.Add(jsonObject);
                    }
                });
            }
            var json = new JSONObject();
            // These property names match the ones read in SetServiceParaData, so the JSON
            // round-trips through the form.
            json.Put("TokenURL", this.Model.GetValue("FTokenURL"));
            json.Put("TokenPath", this.Model.GetValue("FTokenPath"));
            json.Put("ExpireTime", this.Model.GetValue("FExpireTime"));
            json.Put("Params", paramsArray);
            return json;
        }

        /// <summary>
        /// Replaces the base class's save handling, so the parent window receives only the
        /// serialized JSON string and not the list with a description that the base class sends.
        /// </summary>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbTest"))
            {
                this.RunTest();
                return;
            }
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
            {
                var servicePara = this.GetServiceParam();
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(servicePara))
                {
                    View.ReturnToParentWindow(servicePara);
                    View.Close();
                }
            }
        }

        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

        private void RunTest()
        {
            // An empty URL stops the test before any request is built.
            var url = ObjectUtils.GetString(this.Model.GetValue("FTokenURL"));
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(url))
            {
                View.ShowErrMessage(ResManager.LoadKDString("URL不能为空！", "00222901030038770", SubSystemType.IBPM));
                return;
            }
            // Test parameters are gathered the same way as for saving, with blank keys skipped, so
            // the test sends what would be saved.
            JSONArray paramsArray = new JSONArray();

            DynamicObjectCollection objs = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty(objs))
            {
                objs.ToList().ForEach(m =>
                {
                    string key = ObjectUtils.Object2String(m["Key"]);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(key))
                    {
                        JSONObject jsonObject = new JSONObject();
                        jsonObject.Put("Key", key);
                        jsonObject.Put("Value", ObjectUtils.Object2String(m["Value"]));
                        jsonObject.Put("TestValue", ObjectUtils.Object2String(m["TestValue"]));
                        paramsArray.Add(jsonObject);
                    }
                });
            }
            var httpResult = HttpServiceHelper.SendHttpForCustomAuth(url, paramsArray);
            // A request that threw an exception is reported by its status description, and no
            // result parsing is tried.
            if (httpResult.IsException)
            {
                View.ShowErrMessage(httpResult.StatusDescription);
                return;
            }
            if (httpResult.StatusCode == HttpStatusCode.OK)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(httpResult.ResultString))
                {
                    View.ShowMessage(ResManager.LoadKDString("返回结果为空！", "00222901030039270", SubSystemType.IBPM));
                    return;
                }
                // The default message says that no value was found at the token path; it is
                // replaced only when that path yields a non-blank value.
                var msg = string.Format(ResManager.LoadKDString("获取状态值为空，返回结果：{0}", "00222901030039271", SubSystemType.IBPM), httpResult.ResultString);

                var tagKey = ObjectUtils.GetString(this.Model.GetValue("FTokenPath"));
                var resultStatus = HttpServiceHelper.GetJsonTagByKey(httpResult.ResultString, tagKey);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(resultStatus))
                {
                    msg = string.Format(ResManager.LoadKDString("测试成功，返回结果{0}：{1}", "00222901030039272", SubSystemType.IBPM), tagKey, resultStatus);
                }
                View.ShowMessage(msg);
                return;
            }
            // Any status other than OK is shown with its code and the raw response.
            View.ShowMessage(string.Format(ResManager.LoadKDString("返回状态码：{0}；返回结果：{1}", "00222901030039273", SubSystemType.IBPM), httpResult.StatusCode, httpResult.ResultString));
        }
    }
}
