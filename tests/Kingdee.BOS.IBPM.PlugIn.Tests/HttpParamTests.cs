/*
 * Tests the invoke-HTTP parameter page and its two token settings pages against an HttpListener on
 * a free loopback port, started in the constructor and served by a background loop. The loop
 * answers three paths: /oauth checks the posted client credentials, /custom issues a token built
 * from the posted user, and every other path echoes the Authorization header, query and body back
 * as JSON with code "200". The tests point StatePath and SuccessCode at fields of that echo, so a
 * reported success proves which header, query or body was actually sent. Results are read from the
 * last Log line.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Web;
using Xunit;

namespace Kingdee.BOS.IBPM.PlugIn.Tests
{
    /// <summary>The invoke-HTTP parameters, IBPM_SrvParamInvokeHttp, with their OAuth2 and custom token settings, IBPM_SrvParamOAuth2 and IBPM_SrvParamCustomAuth, against a listener on 127.0.0.1.</summary>
    public class HttpParamTests : RuntimeTest, IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public HttpParamTests()
        {
            // Binding port 0 lets the system pick a free port, and the probe is stopped before the
            // HttpListener claims that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // Serve runs without being awaited and answers requests until the listener is closed.
            Task.Run(Serve);
        }

        /// <summary>
        /// Closing the listener makes the pending GetContextAsync fail, which ends Serve through
        /// its catch.
        /// </summary>
        public void Dispose() => _listener.Close();

        /// <summary>/oauth checks the client credentials, /custom issues a token for the posted user, /api echoes the request.</summary>
        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The whole body is read first, because /oauth looks for form fields in it and
                // /custom parses it as JSON.
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                int status = 200;
                string reply;
                if (path == "/oauth")
                {
                    // Only client id "cid" with secret "sec" gets tok1; anything else gets status
                    // 401 and an error body, which the tests expect to be reported as
                    // Unauthorized.
                    bool valid = body.Contains("grant_type=client_credentials") && body.Contains("client_id=cid") && body.Contains("client_secret=sec");
                    status = valid ? 200 : 401;
                    reply = valid ? "{\"access_token\":\"tok1\"}" : "{\"error\":\"bad client\"}";
                }
                else if (path == "/custom")
                {
                    // The token is "ct-" followed by the posted user, so ct-u1 or ct-t1 shows
                    // whether the Value or the TestValue of the parameter was sent.
                    reply = "{\"data\":{\"token\":\"ct-" + JSONObject.Parse(body)["user"] + "\"}}";
                }
                else
                {
                    // The echo always carries code "200", which matches the default StatePath
                    // "code" and SuccessCode "200" from Setting.
                    var echo = new JSONObject { ["code"] = "200", ["auth"] = context.Request.Headers["Authorization"] ?? "", ["query"] = context.Request.Url.Query, ["body"] = body };
                    reply = echo.ToString();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Builds the parameter JSON for a POST to /api. The body value {FBillNo} and the URL value
        /// zh are what gets saved, while their test values, T-{GUID} and en, are what the Test
        /// button sends.
        /// </summary>
        private string Setting(string authType, string tokenPosition, string authSetting) => new JSONObject
        {
            ["RequestType"] = "POST", ["URL"] = _url + "api", ["AuthType"] = authType, ["AuthSetting"] = authSetting, ["TokenKey"] = "Authorization",
            ["TokenPosition"] = tokenPosition, ["StatePath"] = "code", ["SuccessCode"] = "200",
            ["HeadParams"] = new JSONArray(), ["BodyParams"] = new JSONArray { new JSONObject { ["BodyKey"] = "id", ["BodyValue"] = "{FBillNo}", ["BodyTestValue"] = "T-{GUID}" } },
            ["UrlParams"] = new JSONArray { new JSONObject { ["UrlKey"] = "lang", ["UrlValue"] = "zh", ["UrlTestValue"] = "en" } }
        }.ToString();

        /// <summary>
        /// Passing a client id other than "cid" makes the token request fail at /oauth.
        /// </summary>
        private string OAuth2Setting(string clientId) => "{\"TokenURL\":\"" + _url + "oauth\",\"TokenPath\":\"access_token\",\"ClientID\":\"" + clientId + "\",\"ClientSecret\":\"sec\",\"Params\":[]}";

        /// <summary>
        /// Reads the last line of the shared Log, so each assertion must follow directly after the
        /// action it checks.
        /// </summary>
        private static string Last => Log.Last();

        [Fact]
        public void InvokeHttpTestsTheRequestAndReturnsItsParameters()
        {
            var page = Open("IBPM_SrvParamInvokeHttp", ("ServicePara", Setting("0", "0", "")));
            Assert.Equal("en", page.Model.GetValue("FUrlTestValue", 0));
            page.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 测试成功，返回结果code=200", Last);

            page.SetValue("FSuccessCode", "0");
            page.ClickBarItem("tbTest");
            // With SuccessCode "0", the echoed code 200 no longer matches, and the failure message
            // includes the whole echo.
            Assert.StartsWith("message [IBPM_SrvParamInvokeHttp] 测试失败，code=200，返回结果：", Last);
            Assert.Contains("?lang=en", Last);
            // {GUID} in the test value is replaced by a lowercase hex GUID when the request is
            // sent.
            Assert.Matches("T-[0-9a-f]{8}-", Last);

            page.ClickBarItem("tbSave");
            var saved = JSONObject.Parse(((System.Collections.Generic.List<string>)page.ReturnData)[0]);
            // The saved parameter keeps the {FBillNo} placeholder and not the test value that was
            // sent.
            Assert.Equal("{FBillNo}", ((JSONObject)((JSONArray)saved["BodyParams"])[0])["BodyValue"]);
            Assert.Equal("0", saved["SuccessCode"]);

            var empty = Open("IBPM_SrvParamInvokeHttp");
            empty.ClickBarItem("tbTest");
            Assert.Equal("error [IBPM_SrvParamInvokeHttp] URL不能为空！", Last);
        }

        [Fact]
        public void InvokeHttpFetchesAnOAuth2TokenIntoTheHeadAsBearer()
        {
            var page = Open("IBPM_SrvParamInvokeHttp", ("ServicePara", Setting("1", "0", OAuth2Setting("cid"))));
            page.SetValue("FStatePath", "auth");
            // Checking the echoed Authorization header shows that AuthType "1" with TokenPosition
            // "0" sends the OAuth2 token as "Bearer tok1".
            page.SetValue("FSuccessCode", "Bearer tok1");
            page.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 测试成功，返回结果auth=Bearer tok1", Last);

            page.SetValue("FAuthSetting", OAuth2Setting("nobody"));
            page.ClickBarItem("tbTest");
            // A token request that fails stops the test with the status name and the body returned
            // by /oauth.
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 认证出错，返回状态码：Unauthorized；返回结果：{\"error\":\"bad client\"}", Last);
        }

        [Fact]
        public void InvokeHttpPutsACustomTokenIntoTheUrlAndChecksItsSettings()
        {
            string custom = "{\"TokenURL\":\"" + _url + "custom\",\"TokenPath\":\"data.token\",\"Params\":[{\"Key\":\"user\",\"Value\":\"u1\",\"TestValue\":\"t1\"}]}";
            var page = Open("IBPM_SrvParamInvokeHttp", ("ServicePara", Setting("2", "2", custom)));
            page.SetValue("FStatePath", "query");
            // AuthType "2" with TokenPosition "2" appends the token to the query under the
            // TokenKey. The value ct-u1 shows that the Value, not the TestValue, of the custom
            // settings was posted here.
            page.SetValue("FSuccessCode", "?lang=en&Authorization=ct-u1");
            page.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 测试成功，返回结果query=?lang=en&Authorization=ct-u1", Last);

            page.SetValue("FTokenKey", "");
            page.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 令牌标识不能为空!", Last);
            page.SetValue("FAuthSetting", "{\"TokenURL\":\"" + _url + "custom\"}");
            page.ClickBarItem("tbTest");
            // TokenKey is still empty at this point, yet the token-path message is reported, so
            // the authorization settings are checked before the token key.
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 授权配置-令牌路径不能为空!", Last);
            page.SetValue("FAuthSetting", "");
            page.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamInvokeHttp] 请先设置授权配置!", Last);
        }

        [Fact]
        public void AuthorisationF7OpensTheOAuth2SettingsAndStoresWhatTheyReturn()
        {
            var page = Open("IBPM_SrvParamInvokeHttp", ("ServicePara", Setting("1", "0", OAuth2Setting("cid"))));
            // F7 on FAuthSetting opens the OAuth2 page filled from the current JSON, and saving
            // there writes the edited JSON back into FAuthSetting.
            page.F7("FAuthSetting");
            var oauth = Page("IBPM_SrvParamOAuth2");
            Assert.Equal("cid", oauth.Model.GetValue("FClientID"));
            oauth.ClickBarItem("tbTest");
            Assert.Equal("message [IBPM_SrvParamOAuth2] 测试成功，返回结果access_token：tok1", Last);

            oauth.SetValue("FClientID", "cid2");
            oauth.ClickBarItem("tbSave");
            Assert.Equal("cid2", JSONObject.Parse((string)page.Model.GetValue("FAuthSetting"))["ClientID"]);

            var emptyUrl = Open("IBPM_SrvParamOAuth2");
            emptyUrl.ClickBarItem("tbTest");
            Assert.Equal("error [IBPM_SrvParamOAuth2] URL不能为空！", Last);
        }

        [Fact]
        public void CustomTokenSettingsTestTheirRequestAndReturnTheirJson()
        {
            var page = Open("IBPM_SrvParamCustomAuth");
            page.SetValue("FTokenURL", _url + "custom");
            page.SetValue("FTokenPath", "data.token");
            page.CreateNewEntryRow("FEntityPara");
            page.SetValue("FKey", "user", 0);
            page.SetValue("FTestValue", "t1", 0);
            page.ClickBarItem("tbTest");
            // This page posts its own TestValue, so the token comes back as ct-t1.
            Assert.Equal("message [IBPM_SrvParamCustomAuth] 测试成功，返回结果data.token：ct-t1", Last);

            page.SetValue("FTokenPath", "data.none");
            page.ClickBarItem("tbTest");
            // A token path that does not resolve in the reply gives the empty-state message.
            Assert.StartsWith("message [IBPM_SrvParamCustomAuth] 获取状态值为空", Last);

            page.ClickBarItem("tbSave");
            // This page returns its JSON as a single string, whereas the invoke-HTTP page returns
            // a list.
            var saved = JSONObject.Parse((string)page.ReturnData);
            Assert.Equal("user", ((JSONObject)((JSONArray)saved["Params"])[0])["Key"]);
        }
    }
}
