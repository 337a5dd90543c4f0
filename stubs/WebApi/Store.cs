// Stand-in for the web API server's data: loaded from data.json, then kept in memory
// (sign-in sessions, notifications read and sent).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace WebApi.StandIn
{
    public class Store
    {
        public Data Data { get; }
        public ConcurrentDictionary<string, Session> Sessions { get; } = new();
        private int _nextNotificationOid;

        public Store(string path)
        {
            Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            _nextNotificationOid = Data.Notifications.Select(n => n.Oid).DefaultIfEmpty(9000).Max() + 1;
        }

        public Session SignIn(string userName, string role)
        {
            var session = new Session { UserName = userName, FullName = userName, Role = role ?? "", Token = Guid.NewGuid().ToString("N") };
            Sessions[session.Token] = session;
            return session;
        }

        public List<Notification> NotificationsOf(string user)
        {
            lock (Data.Notifications)
                return Data.Notifications.Where(n => n.User == user).OrderByDescending(n => n.Oid).ToList();
        }

        public Notification AddNotification(string user, string title, string path)
        {
            lock (Data.Notifications)
            {
                var notification = new Notification { Oid = _nextNotificationOid++, User = user, Title = title, Path = path };
                Data.Notifications.Add(notification);
                return notification;
            }
        }

        public void MarkRead(string user, IEnumerable<int> oids)
        {
            lock (Data.Notifications)
                foreach (var n in Data.Notifications.Where(n => n.User == user && oids.Contains(n.Oid)))
                    n.IsRead = true;
        }

        /// <summary>
        /// The user's task metrics at a date: how many tasks, their average and oldest age in days, and
        /// per month of creation (newest first, six at most) the average age of the tasks created then.
        /// </summary>
        public object Metrics(string user, DateTime today)
        {
            var tasks = Data.Tasks.Where(t => t.AssignedTo == user).ToList();
            int Age(TaskItem t) => (int)(today - t.Created).TotalDays;
            var months = tasks.GroupBy(t => new DateTime(t.Created.Year, t.Created.Month, 1))
                .OrderByDescending(g => g.Key).Take(6)
                .Select(g => new
                {
                    year = g.Key.Year,
                    month = g.Key.ToString("MMMM", CultureInfo.InvariantCulture),
                    shortMonthName = g.Key.ToString("MMM", CultureInfo.InvariantCulture),
                    days = (int)Math.Round(g.Average(Age))
                }).ToList();
            return new
            {
                myTasksCount = tasks.Count,
                ageOfMyTasksAverage = tasks.Count == 0 ? 0 : Math.Round(tasks.Average(Age), 1),
                oldestMyTaskDays = tasks.Count == 0 ? 0 : tasks.Max(Age),
                monthsList = months
            };
        }

        /// <summary>The user's tasks last worked on first (eight at most), as cards to go back to.</summary>
        public object Pickup(string user)
        {
            var items = Data.Tasks.Where(t => t.AssignedTo == user).OrderByDescending(t => t.Modified).Take(8)
                .Select(t => (task: t, node: Node(t.Oid)))
                .Select(x => new { oid = x.task.Oid, name = x.node?.Name, typeName = x.node?.TypeName, uriPath = $"/mytasks/{x.task.QueueOid}/{x.task.Oid}" });
            return new { homePickupDtos = items.ToList() };
        }

        public NodeItem Node(int oid) => Data.Nodes.FirstOrDefault(n => n.Oid == oid);
    }

    public class Session
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Role { get; set; }
        public string Token { get; set; }
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;
    }

    public class Data
    {
        public JsonElement Config { get; set; }
        public List<JsonElement> Menu { get; set; }
        public Dictionary<string, JsonElement> Pages { get; set; }
        public List<JsonElement> Shortcuts { get; set; }
        public List<JsonElement> Methods { get; set; }
        public List<NodeItem> Nodes { get; set; }
        public List<JsonElement> Types { get; set; }
        public List<TaskItem> Tasks { get; set; }
        public List<Notification> Notifications { get; set; }
    }

    public class NodeItem
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
        public string TypeKey { get; set; }
        public string TypeName { get; set; }
        public string ClassKey { get; set; }
    }

    public class TaskItem
    {
        public int Oid { get; set; }
        public int QueueOid { get; set; }
        public string AssignedTo { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class Notification
    {
        public int Oid { get; set; }
        public string User { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public bool IsRead { get; set; }
    }
}
