using System.Net;
using System.Text;

namespace Blazor.Tests
{
    /// <summary>
    /// The server API as the tests need it: fixed JSON per path; anything else is 404.
    /// </summary>
    public class FakeApi : HttpMessageHandler
    {
        public Dictionary<string, string> Replies { get; } = new(StringComparer.OrdinalIgnoreCase);

        public HttpClient Client() => new HttpClient(this) { BaseAddress = new Uri("http://localhost/") };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.PathAndQuery.TrimStart('/');
            var response = Replies.TryGetValue(path, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
            return Task.FromResult(response);
        }

        public static string Node(int oid, string name, string typeKey, string classKey = "NODE") =>
            $"{{\"oid\":{oid},\"name\":\"{name}\",\"typeKey\":\"{typeKey}\",\"classKey\":\"{classKey}\",\"key\":\"K{oid}\"}}";

        /// <summary>A repository of one queue and two projects, and the menu.</summary>
        public static FakeApi Repository()
        {
            var api = new FakeApi();
            api.Replies["api/menu"] = "{\"sectionMenuDto\":[{\"key\":\"HOME\",\"title\":\"Home\",\"url\":\"/home\"}," +
                "{\"key\":\"MYTASKS\",\"title\":\"My Tasks\",\"url\":\"/mytasks\"},{\"key\":\"EXPLORER\",\"title\":\"Explore\",\"url\":\"/explorer/types\"}," +
                "{\"key\":\"MYITEMS\",\"title\":\"My Items\",\"url\":\"/myitems\"}]}";
            api.Replies["api/node/queuetask/10/101"] = $"[{Node(10, "Submissions - Review", "Q_REVIEW", "WORKFLOW_QUEUE")},{Node(101, "Dossier Alpha", "PROJECT")}]";
            api.Replies["api/node/10"] = Node(10, "Submissions - Review", "Q_REVIEW", "WORKFLOW_QUEUE");
            api.Replies["api/node/101"] = Node(101, "Dossier Alpha", "PROJECT");
            api.Replies["api/node/getidentitynodes/101_102"] = $"[{Node(101, "Dossier Alpha", "PROJECT")},{Node(102, "Annex", "DOC")}]";
            api.Replies["api/exploredatabase"] = "{\"nodes\":[{\"key\":\"PROJECT\",\"title\":\"Projects\"}]}";
            return api;
        }
    }
}
