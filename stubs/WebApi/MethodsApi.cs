// Stand-in for the web API server's methods (the forms the Blazor library runs): it keeps method
// definitions (methods.json), answers a method with its controls and their values, the values a
// control loads when another changes, a grid's rows (saved and removed one by one, in sequence order), tree nodes,
// uploaded files and a wizard's saved state; it checks and records each save (GET /standin/saves)
// and answers its notification as the server's workflow would.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApi.StandIn
{
    public static class MethodsApi
    {
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        public static void MapMethodsApi(this WebApplication app)
        {
            var store = app.Services.GetRequiredService<Store>();
            var methods = new Methods(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "methods.json")))!.AsObject(), store);
            var api = app.MapGroup("/api").RequireAuthorization();
            // A method is a node too (the breadcrumb of /wizard/{oid} reads it as one).
            foreach (var m in methods.All)
                if (store.Node((int)m["oid"]!) == null)
                    store.Data.Nodes.Add(new NodeItem { Oid = (int)m["oid"]!, Name = (string)m["name"], Title = (string)m["name"], Key = (string)m["displayKey"], TypeKey = "METHOD", TypeName = "Method" });

            api.MapGet("/method", (int methodOid, string contextIdentity) =>
                methods.Find(m => (int)m["oid"]! == methodOid) is { } m ? Results.Json(methods.View(m, contextIdentity)) : Results.NotFound());
            api.MapGet("/methodkey", (string key, string contextIdentity) =>
                methods.ByKey(key) is { } m ? Results.Json(methods.View(m, contextIdentity)) : Results.NotFound());
            api.MapGet("/methodBykey", (string key) => methods.ByKey(key) is { } m
                ? Results.Json(new { oid = (int)m["oid"]!, name = (string)m["name"], key, contextKey = (string)m["contextKey"] ?? "SYSTEM_ROOT" })
                : Results.NotFound());
            api.MapGet("/method/controlvalue", (int methodOid, int controlOid, string filter, string contextIdentity) =>
                methods.Control(methodOid, controlOid) is { } c ? Results.Json(methods.Value(methodOid, c, contextIdentity, filter)) : Results.NotFound());
            api.MapGet("/method/treenodes", (int methodOid, string controlKey) =>
                new { nodes = methods.Find(m => (int)m["oid"]! == methodOid)?["controls"]!.AsArray().FirstOrDefault(c => (string)c!["key"] == controlKey)?["tree"] });
            api.MapGet("/systeminfo/getdecimaldigits", () => Results.Text(methods.DecimalDigits.ToString()));

            api.MapGet("/grid/values", (int methodOid, int controlOid, string contextIdentity) =>
                Results.Json(methods.Grid(methodOid, controlOid, contextIdentity ?? "")));
            api.MapPut("/grid/row/{methodOid:int}/{controlOid:int}/{identity}", async (HttpRequest request, int methodOid, int controlOid, string identity) =>
            {
                var row = JsonNode.Parse(await JsonSerializer.DeserializeAsync<string>(request.Body))!.AsObject();
                return Results.Json(methods.SaveRow(methodOid, controlOid, ContextOf(identity, row), row));
            });
            api.MapPost("/grid/row/remove/{methodOid:int}/{controlOid:int}/{identity}", async (HttpRequest request, int methodOid, int controlOid, string identity) =>
            {
                var row = (await JsonNode.ParseAsync(request.Body))!.AsObject();
                return Results.Json(methods.RemoveRow(methodOid, controlOid, ContextOf(identity, row), row));
            });

            api.MapPost("/method/save", async (HttpRequest request, ClaimsPrincipal user, int methodOid, string contextIdentity) =>
            {
                var form = await request.ReadFormAsync();
                var values = form.ToDictionary(f => f.Key, f => f.Value.ToString());
                return Results.Json(methods.Save(user.Identity!.Name, methodOid, contextIdentity, values));
            });
            api.MapGet("/notifications/{key}", (string key) =>
                methods.Notifications.TryGetValue(key, out var notification) ? Results.Json(notification) : Results.NoContent());
            api.MapGet("/method/wizardstate", (string dKey) =>
                methods.WizardStates.TryGetValue(dKey ?? "", out var xml) ? Results.Json(new { xmlConfig = xml }) : Results.NotFound());

            api.MapPost("/file", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                foreach (var file in form.Files)
                {
                    using var memory = new MemoryStream();
                    await file.CopyToAsync(memory);
                    methods.Files[form["storeFullName"].ToString()] = (file.FileName, file.ContentType, memory.ToArray());
                }
                return Results.Ok();
            });
            api.MapGet("/file/{context}/{index:int}/{attribute}", (string context, int index, string attribute) =>
            {
                var stored = methods.Value(context, attribute);
                var files = string.IsNullOrEmpty(stored) ? null : JsonNode.Parse(stored)?.AsArray();
                var info = files?.ElementAtOrDefault(index);
                var name = info == null ? null : $"{info["storePath"]}/{info["storeName"]}";
                return name != null && methods.Files.TryGetValue(name, out var file)
                    ? Results.File(file.Content, file.ContentType, file.FileName) : Results.NotFound();
            });

            // The stand-in's own view of what was saved, newest first.
            app.MapGet("/standin/saves", () => Results.Json(methods.Saves.Reverse(), Json));
        }

        /// <summary>
        /// A row is saved under "{context}_{rowOid}" (an existing row) or "{context}" (a new one).
        /// </summary>
        private static string ContextOf(string identity, JsonObject row)
        {
            var suffix = "_" + ((int?)row["Oid"] ?? (int?)row["oid"] ?? 0);
            return identity.EndsWith(suffix) ? identity[..^suffix.Length] : identity;
        }
    }

    public class Methods
    {
        private readonly JsonObject _data;
        private readonly Store _store;
        private int _nextOid = 70000;

        public Methods(JsonObject data, Store store)
        {
            _data = data;
            _store = store;
        }

        public int DecimalDigits => (int)_data["decimalDigits"]!;
        /// <summary>The values saved per method and context: control key → value.</summary>
        public ConcurrentDictionary<string, Dictionary<string, string>> Values { get; } = new();
        public ConcurrentDictionary<string, JsonObject> Notifications { get; } = new();
        public ConcurrentDictionary<string, string> WizardStates { get; } = new();
        public ConcurrentDictionary<string, (string FileName, string ContentType, byte[] Content)> Files { get; } = new();
        public ConcurrentQueue<object> Saves { get; } = new();
        private readonly ConcurrentDictionary<string, JsonObject> _grids = new();

        public JsonObject Find(Func<JsonObject, bool> match) =>
            _data["methods"]!.AsArray().Select(m => m!.AsObject()).FirstOrDefault(match);

        public IEnumerable<JsonObject> All => _data["methods"]!.AsArray().Select(m => m!.AsObject());

        public JsonObject ByKey(string key) => Find(m => string.Equals((string)m["displayKey"], key, StringComparison.OrdinalIgnoreCase));

        public JsonObject Control(int methodOid, int controlOid) =>
            Find(m => (int)m["oid"]! == methodOid)?["controls"]!.AsArray().Select(c => c!.AsObject()).FirstOrDefault(c => (int)c["oid"]! == controlOid);

        private static string Key(int methodOid, string context) => $"{methodOid}|{context}";

        public string Value(string context, string controlKey) =>
            Values.Where(v => v.Key.EndsWith("|" + context)).Select(v => v.Value.GetValueOrDefault(controlKey)).FirstOrDefault(v => v != null);

        /// <summary>
        /// The method as the form reads it: its definition, each control with its value in that context
        /// (saved, else its default) and, for a list, its catalog.
        /// </summary>
        public JsonObject View(JsonObject method, string context)
        {
            var view = method.DeepClone().AsObject();
            foreach (var control in view["controls"]!.AsArray().Select(c => c!.AsObject()))
            {
                var value = Value((int)method["oid"]!, control, context, null);
                control["controlValue"] = JsonSerializer.SerializeToNode(value);
                control.Remove("catalog");
                control.Remove("grid");
                control.Remove("tree");
            }
            return view;
        }

        /// <summary>
        /// A control's value: the saved one or the default; a list's entries (those under the filter, the
        /// value of the control it follows, when it follows one); a grid's rows as the grid's JSON.
        /// </summary>
        public object Value(int methodOid, JsonObject control, string context, string filter)
        {
            var key = (string)control["key"];
            Values.TryGetValue(Key(methodOid, context ?? ""), out var saved);
            var value = saved?.GetValueOrDefault(key) ?? (string)control["defaultValue"];
            if ((string)control["type"] == "Multiple")
                value = Grid(methodOid, (int)control["oid"]!, context ?? "").ToJsonString();
            var catalog = control["catalog"]?.AsArray() ?? control["tree"]?.AsArray();
            var follows = control["triggers"]?.AsArray().Count > 0;
            var chosen = (value ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
            return new
            {
                isCatalog = catalog != null,
                item = new { value, sourceNodeOid = 0 },
                catalog = catalog == null ? null : new
                {
                    values = catalog.Select(e => e!.AsObject())
                        .Where(e => !follows || (string)e["parent"] == filter)
                        .Select(e => new { value = (string)e["value"], text = (string)e["text"], selected = chosen.Contains((string)e["value"]) })
                }
            };
        }

        /// <summary>
        /// A grid in a context: its definition with the rows saved there (the definition's rows at first).
        /// </summary>
        public JsonObject Grid(int methodOid, int controlOid, string context)
        {
            return _grids.GetOrAdd(Key(methodOid, context) + "|" + controlOid, _ =>
            {
                var grid = Control(methodOid, controlOid)?["grid"]?.DeepClone().AsObject() ?? new JsonObject();
                grid["Rows"] ??= new JsonArray();
                foreach (var row in grid["Rows"]!.AsArray())
                    row!["EditGridActions"] ??= grid["RowActions"]?.DeepClone();
                return grid;
            });
        }

        /// <summary>
        /// Saves a row of a grid: a new row gets an oid; every required column must have a value.
        /// </summary>
        public object SaveRow(int methodOid, int controlOid, string context, JsonObject row)
        {
            var grid = Grid(methodOid, controlOid, context);
            lock (grid)
            {
                var cells = row["Attributes"]!.AsArray().Select(a => a!.AsObject()).ToList();
                var missing = grid["Columns"]!.AsArray().Select(c => c!.AsObject())
                    .Where(c => (bool?)c["Required"] == true)
                    .Where(c => string.IsNullOrWhiteSpace(cells.FirstOrDefault(a => (string)a["Key"] == (string)c["KeyAlias"])?["Value"]?.ToString()))
                    .Select(c => (string)c["Name"]).ToList();
                if (missing.Count > 0)
                    return Result("Validation", $"Required: {string.Join(", ", missing)}", (int?)row["Oid"]);
                var rows = grid["Rows"]!.AsArray();
                var oid = (int?)row["Oid"] ?? 0;
                if (oid <= 0)
                    oid = Interlocked.Increment(ref _nextOid);
                var stored = new JsonObject
                {
                    ["Oid"] = oid,
                    ["Key"] = (string)row["Key"],
                    ["Attributes"] = new JsonArray(cells.Select(c => (JsonNode)new JsonObject { ["Key"] = (string)c["Key"], ["Value"] = c["Value"]?.DeepClone() }).ToArray()),
                    ["EditGridActions"] = grid["RowActions"]?.DeepClone()
                };
                var index = rows.Select(r => (int?)r!["Oid"]).ToList().IndexOf(oid);
                if (index >= 0)
                    rows[index] = stored;
                else
                    rows.Add(stored);
                // The rows are kept (and answered) in the order of their sequence cell, so a moved row stays moved.
                var ordered = rows.OrderBy(Sequence).ToList();
                rows.Clear();
                ordered.ForEach(rows.Add);
                return Result("Success", "Row saved", oid);
            }
        }

        /// <summary>A row's place in a grid with a sequence column (the code's "SEQUENCE" cell); 0 without one.</summary>
        private static int Sequence(JsonNode row) =>
            int.TryParse(row!["Attributes"]!.AsArray().FirstOrDefault(a => string.Equals((string)a!["Key"], "SEQUENCE", StringComparison.OrdinalIgnoreCase))?["Value"]?.ToString(), out var sequence) ? sequence : 0;

        public object RemoveRow(int methodOid, int controlOid, string context, JsonObject row)
        {
            var grid = Grid(methodOid, controlOid, context);
            lock (grid)
            {
                var rows = grid["Rows"]!.AsArray();
                var oid = (int?)row["Oid"] ?? (int?)row["oid"] ?? 0;
                var found = rows.FirstOrDefault(r => (int?)r!["Oid"] == oid);
                if (found == null)
                    return Result("Error", "The row does not exist", oid);
                rows.Remove(found);
                return Result("Success", "Row removed", oid);
            }
        }

        /// <summary>
        /// A method's save: every required control must have a value; the values are recorded for the
        /// context, a wizard's state is kept, and the outcome is sent as the save's notification.
        /// </summary>
        public object Save(string user, int methodOid, string context, Dictionary<string, string> form)
        {
            var method = Find(m => (int)m["oid"]! == methodOid);
            if (method == null)
                return Result("Error", "The method does not exist", null);
            var controls = method["controls"]!.AsArray().Select(c => c!.AsObject()).ToList();
            var missing = controls.Where(c => (bool?)c["required"] == true && string.IsNullOrWhiteSpace(form.GetValueOrDefault((string)c["key"])))
                .Select(c => (string)c["displayName"]).ToList();
            if (missing.Count > 0)
                return Result("Validation", $"Required: {string.Join(", ", missing)}", null);

            // File, XML and HTML values come URL-encoded once more by the form.
            var encoded = new[] { "File", "Xml", "Html" };
            var values = controls.Where(c => form.ContainsKey((string)c["key"]))
                .ToDictionary(c => (string)c["key"], c => encoded.Contains((string)c["type"]) ? System.Net.WebUtility.UrlDecode(form[(string)c["key"]]) : form[(string)c["key"]]);
            // A grid's rows are saved one by one (api/grid/row): the save records them as they stand.
            foreach (var grid in controls.Where(c => (string)c["type"] == "Multiple"))
                values[(string)grid["key"]] = Grid(methodOid, (int)grid["oid"]!, context ?? "")["Rows"]!.ToJsonString();
            Values[Key(methodOid, context ?? "")] = values;
            if (form.TryGetValue("wizardDisplayKey", out var wizardKey) && form.TryGetValue("wizardState", out var state))
                WizardStates[wizardKey] = Uri.UnescapeDataString(state);
            var oid = Interlocked.Increment(ref _nextOid);
            Saves.Enqueue(new { time = DateTime.UtcNow, user, methodOid, method = (string)method["name"], context, nodeOid = oid, values });

            var result = Result("Success", $"{method["name"]}: saved as item {oid}", oid);
            if (form.TryGetValue("notificationUniqueKey", out var notificationKey))
                Notifications[notificationKey] = new JsonObject
                {
                    ["oid"] = oid,
                    ["title"] = $"{method["name"]} saved",
                    ["path"] = "/home",
                    ["metadata"] = JsonSerializer.Serialize(result, new JsonSerializerOptions(JsonSerializerDefaults.Web))
                };
            _store.AddNotification(user, $"{method["name"]} saved as item {oid}", "/home");
            return result;
        }

        private static object Result(string status, string description, int? oid) => new
        {
            status,
            messages = new[] { new { status, description } },
            oid,
            queueOid = 0,
            refreshContext = false,
            canNavigateToAssignedTask = false
        };
    }
}
