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
        public override void SetServiceParaData(JSONObject jsonObj)
        {
            //读取地址
            jsonObj.TryGetValue("TokenURL", string.Empty, out string urltokenurl); ;
            //AccessToken路径
            jsonObj.TryGetValue("TokenPath", string.Empty, out string urlTokenPath);
            //Token过期时间
            jsonObj.TryGetValue("ExpireTime", string.Empty, out string urlexpiretime);
            //认证方式
            jsonObj.TryGetValue("Certification", string.Empty, out string jurlccdvlb);
            //客户ID
            jsonObj.TryGetValue("ClientID", string.Empty, out string jurlclientid);
            //客户端密钥
            jsonObj.TryGetValue("ClientSecret", string.Empty, out string jurlclientsecret);
            //扩展参数
            jsonObj.TryGetValue("Params", (JSONArray)null, out JSONArray jsonArray);

            this.Model.SetValue("FTokenURL", urltokenurl);
            this.Model.SetValue("FTokenPath", urlTokenPath);
            this.Model.SetValue("FExpireTime", urlexpiretime);
            this.Model.SetValue("FCertification", jurlccdvlb);
            this.Model.SetValue("FClientID", jurlclientid);
            this.Model.SetValue("FClientSecret", jurlclientsecret);
            if (ListUtils.IsEmpty<object>((IEnumerable<object>)jsonArray))
                return;
            int index = 0;
            Entity entryRow = this.View.BusinessInfo.GetEntity("FEntityPara");
            foreach (JSONObject jsonObj1 in (List<object>)jsonArray)
            {
                jsonObj1.TryGetValue<string>("Key", string.Empty, out string str1);
                jsonObj1.TryGetValue<string>("Value", string.Empty, out string str2);
                jsonObj1.TryGetValue<string>("TestValue", string.Empty, out string str3);
                this.Model.CreateNewEntryRow(entryRow, index);
                this.Model.SetValue("FKey", (object)str1, index);
                this.Model.SetValue("FValue", (object)str2, index);
                this.Model.SetValue("FTestValue", (object)str3, index++);
            }
        }

        public override JSONObject GetServiceParaData()
        {
            var jsonArray = new JSONArray();
            var entityDataObject = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty<DynamicObject>((IEnumerable<DynamicObject>)entityDataObject))
            {
                entityDataObject.ToList<DynamicObject>().ForEach((System.Action<DynamicObject>)(k =>
                {
                    string str1 = ObjectUtils.Object2String(k["Key"]);
                    string str2 = ObjectUtils.Object2String(k["Value"]);
                    string str3 = ObjectUtils.Object2String(k["TestValue"]);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)str1))
                        return;
                    var jsonObject = new JSONObject();
                    jsonObject.Put("Key", (object)str1);
                    jsonObject.Put("Value", (object)str2);
                    jsonObject.Put("TestValue", (object)str3);
                    jsonArray.Add((object)jsonObject);
                }));
            }

            JSONObject jsonObject1 = new JSONObject();
            jsonObject1.Put("TokenURL", this.Model.GetValue("FTokenURL"));
            jsonObject1.Put("TokenPath", this.Model.GetValue("FTokenPath"));
            jsonObject1.Put("ExpireTime", this.Model.GetValue("FExpireTime"));
            jsonObject1.Put("Certification", this.Model.GetValue("FCertification"));
            jsonObject1.Put("ClientID", this.Model.GetValue("FClientID"));
            jsonObject1.Put("ClientSecret", this.Model.GetValue("FClientSecret"));
            jsonObject1.Put("Params", (object)jsonArray);
            return jsonObject1;
        }

        public override string GetServiceParaDescription()
        {
            return string.Empty;
        }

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
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)serviceParam))
                return;

            this.View.ReturnToParentWindow((object)serviceParam);
            this.View.Close();
        }

        private void RunTest()
        {
            string urlJson = ObjectUtils.GetString(this.Model.GetValue("FTokenURL"));
            string clientID = ObjectUtils.GetString(this.Model.GetValue("FClientID"));
            string clientSecret = ObjectUtils.GetString(this.Model.GetValue("FClientSecret"));
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)urlJson))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("URL不能为空！", "00222901030038770", SubSystemType.WF), "");
                return;
            }
            var jsonArray = new JSONArray();
            var entityDataObject = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity("FEntityPara"));
            if (!ListUtils.IsEmpty<DynamicObject>((IEnumerable<DynamicObject>)entityDataObject))
            {
                entityDataObject.ToList<DynamicObject>().ForEach((System.Action<DynamicObject>)(k =>
                {
                    string str1 = ObjectUtils.Object2String(k["Key"]);
                    string str2 = ObjectUtils.Object2String(k["Value"]);
                    string str3 = ObjectUtils.Object2String(k["TestValue"]);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)str1))
                        return;
                    var jsonObject = new JSONObject();
                    jsonObject.Put("Key", (object)str1);
                    jsonObject.Put("Value", (object)str2);
                    jsonObject.Put("TestValue", (object)str3);
                    jsonArray.Add((object)jsonObject);
                }));
            }
            HttpResult httpResult = HttpServiceHelper.SendHttpForOAuth2(urlJson, jsonArray, clientID, clientSecret, true);
            if (httpResult.IsException)
            {
                this.View.ShowErrMessage(httpResult.StatusDescription, "");
                return;
            }

            if (httpResult.StatusCode == HttpStatusCode.OK)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)httpResult.ResultString))
                {
                    this.View.ShowMessage(ResManager.LoadKDString("返回结果为空！", "00222901030039270", SubSystemType.WF));
                    return;
                }

                string str = string.Format(ResManager.LoadKDString("获取状态值为空，返回结果：{0}", "00222901030039271", SubSystemType.WF), (object)httpResult.ResultString);
                string strKey = ObjectUtils.GetString(this.Model.GetValue("FTokenPath"));
                string jsonTagByKey = HttpServiceHelper.GetJsonTagByKey(httpResult.ResultString, strKey);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)jsonTagByKey))
                    str = string.Format(ResManager.LoadKDString("测试成功，返回结果{0}：{1}", "00222901030039272", SubSystemType.WF), (object)strKey, (object)jsonTagByKey);
                this.View.ShowMessage(str);
            }
            else
            {
                this.View.ShowMessage(string.Format(ResManager.LoadKDString("返回状态码：{0}；返回结果：{1}", "00222901030039273", SubSystemType.WF), (object)httpResult.StatusCode, (object)httpResult.ResultString));
            }
        }
    }
}
