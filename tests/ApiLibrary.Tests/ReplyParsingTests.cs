using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

namespace ApiLibrary.Tests
{
    /// <summary>How APIBase and its classes take replies that are not a success: no server, HTTP errors, no status, missing values.</summary>
    public class ReplyParsingTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private volatile int _httpStatus = 200;
        private volatile string _reply = "";

        public ReplyParsingTests()
        {
            _url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext ctx = _listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(_reply);
                        ctx.Response.StatusCode = _httpStatus;
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            });
            CloudApiFixture.UseHost(_url);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void NoServerOrHttpErrorIsANetworkError()
        {
            CloudApiFixture.UseHost("http://127.0.0.1:" + FreePort());
            FuncResult<ObjItemBase> noServer = CloudApiFixture.Call(new APIGetFolderDetail("\\a"));
            Assert.False(noServer.Result);
            Assert.Equal(DictUtil.GetResource("API.Network.Error"), noServer.Description);

            CloudApiFixture.UseHost(_url);
            _httpStatus = 500;
            _reply = "<p>RETURN_STATUS=0</p>";
            FuncResult<bool> serverError = CloudApiFixture.Call(new APILogOff());
            Assert.False(serverError.Result);
            Assert.Equal(DictUtil.GetResource("API.Network.Error"), serverError.Description);
        }

        [Fact]
        public void StatusIsReadFromTheReplyLinesAndItsAbsenceIsAnError()
        {
            _reply = "<html><body>Service unavailable</body></html>";
            FuncResult<ObjItemBase> noStatus = CloudApiFixture.Call(new APIGetFolderDetail("\\a"));
            Assert.False(noStatus.Result);
            Assert.Equal(DictUtil.GetResource("API.Error"), noStatus.Description);

            // Keys in any case, spaces around '=', a status 1 on the shared ending.
            _reply = "<html>\n<p> return_status = 1</p>\n</html>";
            FuncResult<EncryptKeysInfo> expired = CloudApiFixture.Call(new APIGetEncryptKey());
            Assert.False(expired.Result);
            Assert.Equal(1, expired.status);
            Assert.Equal(DictUtil.GetResource("API.NotLogOn"), expired.Description);

            _reply = "<p>RETURN_STATUS=7</p>\n<p>RETURN_STATUSDESCR=Quota exceeded</p>";
            FuncResult<bool> described = CloudApiFixture.Call(new APIChangePassword("n", new Customers { Username = "u", Password = "p" }));
            Assert.False(described.Result);
            Assert.Equal(7, described.status);
            Assert.Equal("Quota exceeded", described.Description);

            _reply = "<p>RETURN_STATUS=0</p>\n<p>RETURN_PRIVATEKEY=abc=</p>\n<p>RETURN_PUUBLICKEY=def</p>";
            FuncResult<EncryptKeysInfo> keys = CloudApiFixture.Call(new APIGetEncryptKey());
            Assert.True(keys.Result);
            Assert.Equal("abc=", keys.ObjValue.PrivateKey);
            Assert.Equal("def", keys.ObjValue.PublicKey);
        }

        [Fact]
        public void GroupMembersOfAnExpiredSessionGiveTheServersStatus()
        {
            _reply = "<p>RETURN_STATUS=1</p>";
            FuncResult<List<GroupMemberInfo>> expired = CloudApiFixture.Call(new APIGetGroupMembers("s1"));
            Assert.False(expired.Result);
            Assert.Equal(1, expired.status);
            Assert.Equal(DictUtil.GetResource("API.NotLogOn"), expired.Description);
        }

        [Fact]
        public void ASuccessLackingAValueTheClassReadsGivesNoCallback()
        {
            _reply = "<p>RETURN_STATUS=0</p>\n<p>RETURN_FOLDERID=5</p>";
            Assert.Null(CloudApiFixture.Call(new APIGetFolderDetail("\\a"), 3000));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
