// Stand-in for the web API server's tasks, workflow, node views, explorer, search, help and dashboard
// calls of the Blazor library (nodes.json, then in memory): it lists and pages the user's tasks, routes
// them between the queues of the workflow's steps (and records each route, GET /standin/routes), and
// serves the nodes' attributes, views, children and comments. The Power BI and report servers are
// outside hosts: api/powerbi/report and api/fenix/baseurl point at plain pages of this stand-in.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApi.StandIn
{
    public static class TasksApi
    {
        internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        public static void MapTasksApi(this WebApplication app)
        {
            var store = app.Services.GetRequiredService<Store>();
            var data = JsonSerializer.Deserialize<TasksData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "nodes.json")), Json);
            var tasks = new Tasks(store, data);
            var api = app.MapGroup("/api").RequireAuthorization();
            string User(ClaimsPrincipal user) => user.Identity!.Name!;

            // My tasks and the workflow bar.
            api.MapGet("/mytasks/getmytasks", (ClaimsPrincipal user, string criteria) => tasks.MyTasks(User(user), Criteria(criteria)));
            api.MapGet("/Workflow", (int queueOid, string direction) => tasks.TargetSteps(queueOid, direction));
            api.MapGet("/Workflow/queues/{stepKey}/{direction}", (string stepKey) => data.Queues.Where(q => q.StepKey == stepKey));
            api.MapGet("/Workflow/GetTaskStepsHistory", (string stepKey) => tasks.StepsHistory(stepKey));
            api.MapPost("/Workflow/WorkflowRoute", async (HttpRequest request, ClaimsPrincipal user, int sourceQueueId, int targetQueueId, string routeDirection) =>
            {
                var form = await request.ReadFormAsync();
                var identities = form["identities"].Select(int.Parse).ToList();
                return tasks.Route(User(user), sourceQueueId, targetQueueId, routeDirection, identities, form["TargetQueueKey"], form["Comment"]);
            });
            app.MapGet("/standin/routes", () => tasks.Routes);

            // My items: the nodes of the user's tasks, last changed first.
            api.MapGet("/myitems/getmyitems", (ClaimsPrincipal user, string criteria) =>
            {
                var page = tasks.Page(store.Data.Tasks.Where(t => t.AssignedTo == User(user)).Select(t => tasks.NodeDto(t.Oid)), Criteria(criteria));
                return new { items = page.Items, totalItems = page.Total };
            });

            // Node views.
            api.MapGet("/views/views", (string section, string xpathContext) =>
                new { views = data.Views.Where(v => (xpathContext ?? "").TrimEnd('/').EndsWith(v.GetProperty("typeKey").GetString())) });
            api.MapGet("/methods", (string region, string xpathContext) => new
            {
                methods = data.RegionMethods.Where(r => r.Region == region && (xpathContext ?? "").TrimEnd('/').EndsWith(r.TypeKey))
                    .SelectMany(r => r.Methods).Select(oid => store.Data.Methods.First(m => m.GetProperty("oid").GetInt32() == oid))
            });
            api.MapGet("/nodeattributes", (int oid) => new { oid, attributes = tasks.Attributes(oid) });
            api.MapGet("/attributesbrowse", (string criteria) =>
            {
                var asked = JsonNode.Parse(criteria)!["Attributes"]!.AsArray().Select(a => ((int)a!["NodeOid"]!, (string)a["Key"]!)).ToList();
                return new { attributes = asked.Select(a => tasks.Attributes(a.Item1).FirstOrDefault(x => x.Key == a.Item2) ?? new AttributeItem { Key = a.Item2, NodeOid = a.Item1, Name = a.Item2 }) };
            });
            api.MapGet("/views/comments", (int contextoid) => new
            {
                nodes = tasks.Details(contextoid).Comments.Select((c, i) => new
                {
                    oid = i + 1,
                    attributes = new[] { new { key = "SENDER", value = c.Sender }, new { key = "DATE_TIME", value = c.DateTime }, new { key = "DESCRIPTION", value = c.Description } }
                })
            });
            api.MapGet("/nodechildrenbrowse", (int oid) => new { children = tasks.Details(oid).Children.Select(tasks.NodeDto) });
            api.MapGet("/views/exploredetails", (int oid) => new { itemsView = tasks.Details(oid).Children.Select(c => data.RelatedViews.Select(v => v with { Oid = v.Oid + c, ChildOid = c, Alias = store.Node(c)?.Name }).First()) });
            api.MapGet("/projectroles", (string model) =>
            {
                var asked = JsonNode.Parse(model)!;
                var types = asked["Types"]!.AsArray().Select(t => (string)t!).ToList();
                return new { roles = tasks.Details((int)asked["NodeOid"]!).Roles.Where(r => types.Count == 0 || types.Contains(r.Type)) };
            });
            api.MapGet("/node/bytypeandkey", (string type, string key) => Results.Json(store.Data.Nodes.FirstOrDefault(n => n.Key == key && n.TypeKey == type), Json));

            // Explore database and the types' pages.
            store.Data.Types = store.Data.Types.Select(t =>
            {
                var type = JsonNode.Parse(t.GetRawText())!;
                type["url"] = $"/explorer/types/{(string)type["key"]}";
                return JsonSerializer.SerializeToElement(type);
            }).ToList();
            api.MapGet("/types", (string typekey) =>
            {
                var type = store.Data.Types.FirstOrDefault(t => t.GetProperty("key").GetString() == typekey?.ToUpperInvariant());
                return type.ValueKind == JsonValueKind.Undefined ? Results.NotFound()
                    : Results.Json(new { typeName = type.GetProperty("title").GetString(), description = $"The {type.GetProperty("title").GetString()?.ToLowerInvariant()} of the repository." }, Json);
            });
            api.MapGet("/exploredatabase/getnodesbytype", (string typekey, string criteria) =>
            {
                var asked = Criteria(criteria);
                var nodes = asked.ShowChildren ? tasks.Details(asked.Oid).Children.Select(tasks.NodeDto)
                    : store.Data.Nodes.Where(n => n.TypeKey == typekey?.ToUpperInvariant()).Select(n => tasks.NodeDto(n.Oid));
                var page = tasks.Page(nodes, asked);
                return new { types = page.Items, totalItems = page.Total };
            });

            // Global search: by name or key, in one type or all; each search is kept in the user's history.
            api.MapGet("/searchglobal", (ClaimsPrincipal user) =>
                new { searchHistory = data.SearchHistory.Where(h => h.User == User(user)).Reverse().Take(12) });
            api.MapGet("/SearchCategories/getcategory", (string categoryKey) =>
            {
                var category = store.Data.Config.GetProperty("searchCategories").GetProperty("categories").EnumerateArray()
                    .FirstOrDefault(c => c.GetProperty("value").GetString() == categoryKey);
                return category.ValueKind == JsonValueKind.Undefined ? Results.NotFound() : Results.Json(category);
            });
            api.MapGet("/searchglobal/getsearchresults", (ClaimsPrincipal user, string phrase, string category, string criteria) =>
            {
                var found = store.Data.Nodes.Where(n => n.ClassKey == "NODE" && (category == "ALL" || n.TypeKey == category)
                    && ((n.Name ?? "").Contains(phrase, StringComparison.OrdinalIgnoreCase) || (n.Key ?? "").Contains(phrase, StringComparison.OrdinalIgnoreCase)));
                var asked = Criteria(criteria);
                asked.FilterBy = null;
                var page = tasks.Page(found.Select(n => tasks.NodeDto(n.Oid)), asked);
                lock (data.SearchHistory)
                {
                    data.SearchHistory.RemoveAll(h => h.User == User(user) && h.Title == phrase && h.CategoryKey == category);
                    data.SearchHistory.Add(new SearchItem { User = User(user), Title = phrase, CategoryKey = category, CategoryName = category == "ALL" ? "All" : category });
                }
                return new { types = page.Items, totalItems = page.Total };
            });

            // Dashboards and reports.
            api.MapGet("/Category", () => new { categories = data.Categories.Select(c => new { key = c, title = c }) });
            api.MapGet("/TypeReport", () => new { typeReportDtos = new[] { "All Items", "dashboard", "report" }.Select(t => new { title = t }) });
            api.MapGet("/dashboard", (string criteria) =>
            {
                var asked = Criteria(criteria);
                var found = data.Dashboards.Where(d => (string.IsNullOrEmpty(asked.FilterBy) || asked.FilterBy == "All Items" || d.Type == asked.FilterBy)
                    && (d.Name ?? "").Contains(asked.SearchToken ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
                return new { dashboards = found, totalItems = found.Count };
            });
            api.MapGet("/dashboard/viewbydk", (string displaykey) => Results.Json(data.Dashboards.FirstOrDefault(d => d.Key == displaykey), Json));
            api.MapGet("/powerbi/report", (HttpRequest request, string reportId) =>
                new { oid = 0, reportId, embedUrl = $"{request.Scheme}://{request.Host}/standin/powerbi", accessToken = tasks.NewKey() });
            api.MapGet("/fenix/baseurl", (HttpRequest request) => $"{request.Scheme}://{request.Host}/standin/report");
            api.MapPost("/onetimekey", () => new { key = tasks.NewKey() });
            app.MapGet("/standin/powerbi", (string reportId, string token) =>
                tasks.TakeKey(token) ? Page("Power BI (stand-in)", $"Report {reportId}", data.Dashboards.FirstOrDefault(d => d.ReportId == reportId)?.Name) : Results.StatusCode(403));
            app.MapGet("/standin/report/WebReport.aspx", (string iNodeId, string coNodes, string coViewId, string otk) =>
                tasks.TakeKey(otk) ? Page("Report server (stand-in)", $"Report {coViewId}, node {iNodeId}, co-nodes {coNodes}", data.Dashboards.FirstOrDefault(d => d.Key == coViewId)?.Name) : Results.StatusCode(403));
        }

        private static Criteria Criteria(string json) =>
            string.IsNullOrEmpty(json) ? new Criteria() : JsonSerializer.Deserialize<Criteria>(json, Json) ?? new Criteria();

        private static IResult Page(string title, string text, string name) =>
            Results.Content($"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body style=\"font-family:sans-serif\">" +
                $"<h2>{WebUtility.HtmlEncode(name ?? title)}</h2><p>{WebUtility.HtmlEncode(title)}: {WebUtility.HtmlEncode(text)}</p></body></html>", "text/html");
    }

    /// <summary>
    /// The tasks, the workflow's steps and queues, and the routes taken.
    /// </summary>
    public class Tasks
    {
        private readonly Store _store;
        private readonly TasksData _data;
        private readonly ConcurrentDictionary<string, bool> _keys = new();
        public List<RouteRecord> Routes { get; } = new();

        public Tasks(Store store, TasksData data)
        {
            _store = store;
            _data = data;
            store.Data.Nodes.AddRange(data.Nodes);
            store.Data.Tasks.AddRange(data.Tasks);
            foreach (var page in data.Pages)
                store.Data.Pages.TryAdd(page.Key, page.Value);
        }

        public QueueItem Queue(int oid) => _data.Queues.FirstOrDefault(q => q.QueueOid == oid);

        public NodeDetails Details(int oid) => _data.Details.TryGetValue(oid.ToString(), out var details) ? details : new NodeDetails();

        public List<AttributeItem> Attributes(int oid) => Details(oid).Attributes.Select(a => a with { NodeOid = oid }).ToList();

        public object NodeDto(int oid)
        {
            var node = _store.Node(oid) ?? new NodeItem();
            var details = Details(oid);
            return new
            {
                node.Oid, node.Name, node.Title, node.Key, node.TypeKey, node.TypeName, node.ClassKey,
                processName = _data.Process, categoryName = details.Category, modifiedTimeZone = details.Modified
            };
        }

        /// <summary>
        /// A page of a list, by name, key or type containing the search token, in the category of
        /// FilterBy ("All" or none for every one), sorted by Name, Type or Last Update.
        /// </summary>
        public (List<T> Items, int Total) Page<T>(IEnumerable<T> items, Criteria criteria)
        {
            var list = items.Select(i => (item: i, json: JsonSerializer.SerializeToNode(i, TasksApi.Json)!)).Where(x =>
                (string.IsNullOrEmpty(criteria.FilterBy) || criteria.FilterBy == "All" || (string)x.json["categoryName"] == criteria.FilterBy)
                && (string.IsNullOrEmpty(criteria.SearchToken) || new[] { "name", "key", "typeName", "title" }
                    .Any(p => ((string)x.json[p] ?? "").Contains(criteria.SearchToken, StringComparison.OrdinalIgnoreCase)))).ToList();
            string column = criteria.OrderBy?.Column switch { "Name" => "name", "Type" => "typeName", "Last Update" => "modifiedTimeZone", _ => null };
            if (column != null && criteria.OrderBy.Direction is "asc" or "desc")
            {
                list = list.OrderBy(x => x.json[column]?.ToString()).ToList();
                if (criteria.OrderBy.Direction == "desc")
                    list.Reverse();
            }
            int size = criteria.PageSize > 0 ? criteria.PageSize : 10;
            return (list.Skip((Math.Max(criteria.Page, 1) - 1) * size).Take(size).Select(x => x.item).ToList(), list.Count);
        }

        public object MyTasks(string user, Criteria criteria)
        {
            var mine = _store.Data.Tasks.Where(t => t.AssignedTo == user).Select(t =>
            {
                var node = _store.Node(t.Oid) ?? new NodeItem();
                var queue = Queue(t.QueueOid);
                return new
                {
                    oid = t.Oid, title = node.Name, name = node.Name, node.Key, node.TypeKey, node.TypeName, queueOid = t.QueueOid,
                    queueName = queue?.Name, stepKey = queue?.StepKey, stepName = _data.Steps.FirstOrDefault(s => s.StepKey == queue?.StepKey)?.Name,
                    processName = _data.Process, identity = $"{t.QueueOid}_{t.Oid}", xPath = $"{queue?.QueueKey}/{node.TypeKey}",
                    categoryName = Details(t.Oid).Category, modified = t.Modified, modifiedTimeZone = t.Modified
                };
            });
            var page = Page(mine, criteria);
            return new { tasks = page.Items, totalItems = page.Total };
        }

        /// <summary>
        /// Done goes to the next step, Send Back to the one before.
        /// </summary>
        public IEnumerable<StepItem> TargetSteps(int queueOid, string direction)
        {
            int index = _data.Steps.FindIndex(s => s.StepKey == Queue(queueOid)?.StepKey);
            int target = index < 0 ? -1 : string.Equals(direction, "Done", StringComparison.OrdinalIgnoreCase) ? index + 1 : index - 1;
            return target >= 0 && target < _data.Steps.Count ? new[] { _data.Steps[target] } : Array.Empty<StepItem>();
        }

        public IEnumerable<object> StepsHistory(string stepKey)
        {
            int index = _data.Steps.FindIndex(s => s.StepKey == stepKey);
            return _data.Steps.Select((s, i) => new { s.StepKey, s.Name, isCompleted = i < index, isActive = i == index });
        }

        /// <summary>
        /// Moves the tasks of the source queue to the target queue (and so to its user), and records the route.
        /// </summary>
        public object Route(string user, int sourceQueueId, int targetQueueId, string direction, List<int> identities, string targetStepKey, string comment)
        {
            var target = Queue(targetQueueId);
            var moved = _store.Data.Tasks.Where(t => identities.Contains(t.Oid) && t.QueueOid == sourceQueueId && t.AssignedTo == user).ToList();
            if (target == null || target.StepKey != targetStepKey || moved.Count != identities.Count)
                return new { status = "Error", messages = new[] { new { status = "Error", description = "The tasks are not in that queue, or the target queue is not of the target step." } } };
            foreach (var task in moved)
            {
                task.QueueOid = target.QueueOid;
                task.AssignedTo = target.UserName;
                task.Modified = DateTime.UtcNow;
            }
            lock (Routes)
                Routes.Add(new RouteRecord(DateTime.UtcNow, user, sourceQueueId, targetQueueId, direction, identities, comment));
            return new { status = "Success", messages = Array.Empty<object>(), refreshContext = true };
        }

        /// <summary>A key an outside host's page takes once.</summary>
        public string NewKey()
        {
            var key = Guid.NewGuid().ToString("N");
            _keys[key] = true;
            return key;
        }

        public bool TakeKey(string key) => key != null && _keys.TryRemove(key, out _);
    }

    public record RouteRecord(DateTime Date, string User, int SourceQueueId, int TargetQueueId, string Direction, List<int> Identities, string Comment);

    public class Criteria
    {
        public string SearchToken { get; set; }
        public string FilterBy { get; set; }
        public OrderByItem OrderBy { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public bool ShowChildren { get; set; }
        public int Oid { get; set; }
    }

    public class OrderByItem
    {
        public string Column { get; set; }
        public string Direction { get; set; }
    }

    public class TasksData
    {
        public string Process { get; set; }
        public List<StepItem> Steps { get; set; }
        public List<QueueItem> Queues { get; set; }
        public List<NodeItem> Nodes { get; set; }
        public List<TaskItem> Tasks { get; set; }
        public Dictionary<string, NodeDetails> Details { get; set; }
        public List<string> Categories { get; set; }
        public List<JsonElement> Views { get; set; }
        public List<ViewItem> RelatedViews { get; set; }
        public List<DashboardItem> Dashboards { get; set; }
        public Dictionary<string, JsonElement> Pages { get; set; }
        public List<SearchItem> SearchHistory { get; set; }
        public List<RegionMethods> RegionMethods { get; set; }
    }

    /// <summary>The methods offered in a region (ITEMMENU: a node's actions) for the nodes of a type.</summary>
    public record RegionMethods(string Region, string TypeKey, List<int> Methods);

    public record StepItem(string StepKey, string Name);

    public record QueueItem(int QueueOid, string QueueKey, string Name, string StepKey, string UserName);

    public record ViewItem(int Oid, int ChildOid, string Key, string Name, string Alias, string Region);

    public class NodeDetails
    {
        public string Category { get; set; }
        public DateTime Modified { get; set; }
        public List<AttributeItem> Attributes { get; set; } = new();
        public List<CommentItem> Comments { get; set; } = new();
        public List<int> Children { get; set; } = new();
        public List<RoleItem> Roles { get; set; } = new();
    }

    public record AttributeItem
    {
        public int NodeOid { get; init; }
        public string Key { get; init; }
        public string Name { get; init; }
        public string DataType { get; init; }
        public string Value { get; init; }
    }

    public record CommentItem(string Sender, string DateTime, string Description);

    public record RoleItem(string RoleName, string UserName, string Type);

    public record DashboardItem(string Key, string Name, string Description, string Type, string ReportId, string Url, string Table, string Column, bool FilterPaneEnabled);

    public class SearchItem
    {
        public string User { get; set; }
        public string Title { get; set; }
        public string CategoryKey { get; set; }
        public string CategoryName { get; set; }
    }
}
