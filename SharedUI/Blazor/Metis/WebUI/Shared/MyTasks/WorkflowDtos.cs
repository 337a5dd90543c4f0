namespace Metis.WebUI.Shared.MyTasks
{
    /// <summary>
    /// A step a task can be routed to from its queue (api/Workflow).
    /// </summary>
    public class TargetStep
    {
        public string StepKey { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A queue of a step, and the user it belongs to (api/Workflow/queues/{stepKey}/{direction}).
    /// </summary>
    public class StepQueue
    {
        public int QueueOid { get; set; }
        public string QueueKey { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// A step of the task's workflow, in route order, as passed or still ahead.
    /// </summary>
    public class RouteStepInfoVM
    {
        public string StepKey { get; set; }
        public string Name { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsActive { get; set; }
    }
}
