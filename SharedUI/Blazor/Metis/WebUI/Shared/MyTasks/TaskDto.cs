namespace Metis.WebUI.Shared.MyTasks
{
    /// <summary>
    /// A task of the user's queues: the node waiting at a workflow step (StepKey) in a queue.
    /// </summary>
    public class TaskDto
    {
        public int Oid { get; set; }
        public string Title { get; set; }
        public string TypeKey { get; set; }
        public string TypeName { get; set; }
        public int QueueOid { get; set; }
        public string QueueName { get; set; }
        public string StepKey { get; set; }
        public string StepName { get; set; }
        public string ProcessName { get; set; }
        public string Direction { get; set; }
        public string Identity { get; set; }
        public string XPath { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// One page of the user's tasks (api/mytasks/getmytasks) and how many there are in all.
    /// </summary>
    public class MyTasksVM
    {
        public List<TaskDto> Tasks { get; set; } = new List<TaskDto>();
        public int TotalItems { get; set; }
    }

    public class TasksSystemInfoVM
    {
        public TasksInfoDto TasksInfo { get; set; }
    }

    public class TasksInfoDto
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
    }
}
