using System.Net;
using System.Text;
using Bunit;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Shared.MyTasks;

namespace Blazor.Tests
{
    /// <summary>
    /// The workflow bar of My Tasks (WorkflowControlBar): which actions
    /// the selected tasks allow, and the route each action asks the server for and posts.
    /// </summary>
    public class WorkflowBarTests : BunitContext
    {
        private readonly RecordingApi _api = new();
        private readonly MMAppState _state;

        public WorkflowBarTests()
        {
            _state = this.AddMyTasksServices(_api.Client());
            _state.CurrentContext.Identity = "10_102";
            _api.Replies["api/Workflow?queueOid=10&direction=Done&identity=10_102"] = "[{\"stepKey\":\"SUB_3_APPROVAL\",\"name\":\"Approval\"}]";
            _api.Replies["api/Workflow/queues/SUB_3_APPROVAL/forward"] =
                "[{\"queueOid\":11,\"name\":\"Approval\",\"userName\":\"jdoe\"},{\"queueOid\":12,\"name\":\"Approval\",\"userName\":\"asmith\"}]";
            _api.Replies["api/Workflow/queues/SUB_2_REVIEW/move"] = "[{\"queueOid\":15,\"name\":\"Review\",\"userName\":\"asmith\"}]";
            _api.Replies["api/Workflow/GetTaskStepsHistory?stepKey=SUB_2_REVIEW&oid=102"] =
                "[{\"name\":\"Draft\",\"isCompleted\":true},{\"name\":\"Review\",\"isActive\":true},{\"name\":\"Approval\"}]";
        }

        private static TaskDto Task(int oid, string typeKey = "PROJECT", string stepKey = "SUB_2_REVIEW") =>
            new TaskDto { Oid = oid, Title = $"Task {oid}", QueueOid = 10, TypeKey = typeKey, StepKey = stepKey, Identity = $"10_{oid}" };

        private IRenderedComponent<WorkflowControlBar> Bar(params TaskDto[] tasks) =>
            Render<WorkflowControlBar>(p => p.Add(b => b.Tasks, tasks.ToList()));

        private static bool[] Disabled(IRenderedComponent<WorkflowControlBar> bar) =>
            bar.FindAll(".mm-workflow-option button.button-action").Select(b => b.HasAttribute("disabled")).ToArray();

        [Fact]
        public void ActionsNeedTasksOfOneTypeAndSendBackAStepWithOneBefore()
        {
            Assert.Equal(new[] { true, true, true }, Disabled(Bar()));
            Assert.Equal(new[] { false, false, false }, Disabled(Bar(Task(101), Task(102))));
            Assert.Equal(new[] { true, true, true }, Disabled(Bar(Task(101), Task(103, "CHANGE"))));
            Assert.Equal(new[] { true, false, false }, Disabled(Bar(Task(101, stepKey: "SUB_1_DRAFT"))));
            Assert.Equal(new[] { true, false, false }, Disabled(Bar(Task(101, stepKey: "SUB_START"))));
        }

        [Fact]
        public void OutsideATaskOrTheTasksListTheBarOffersNoActions()
        {
            _state.CurrentContext.SectionKey = "EXPLORER";

            Assert.Empty(Bar(Task(102)).FindAll("button.button-action"));
        }

        [Fact]
        public void DoneRoutesTheTasksForwardToTheChosenQueueOfTheNextStep()
        {
            var bar = Bar(Task(102));

            bar.Find("button.btn-success.button-action").Click();
            bar.WaitForAssertion(() => Assert.Equal(2, bar.FindAll("input[name='mm-wf-queue']").Count));
            Assert.Equal("SUB_3_APPROVAL", _state.TargetQueueKey);
            Assert.Equal(0, _state.TargetQueueId);
            Assert.Contains("mm-step-active", bar.FindAll(".mm-step-point")[1].ClassName);
            bar.Find("#mm-wf-queue-12").Change(true);
            bar.Find("#mm-wf-comment").Change("Reviewed");
            _api.Replies["api/Workflow/WorkflowRoute?sourceQueueId=10&targetQueueId=12&routeDirection=forward"] = "{\"status\":\"Success\",\"messages\":[]}";
            bar.FindAll(".modal-footer button").Single(b => b.TextContent.Contains("OK")).Click();

            bar.WaitForAssertion(() => Assert.True(_state.WorkflowChange));
            Assert.Equal("identities=102&TargetQueueKey=SUB_3_APPROVAL&Comment=Reviewed", _api.Posted.Single());
            Assert.Single(JSInterop.Invocations, i => i.Identifier == "generics.CerrarModal");
        }

        [Fact]
        public void ReassignMovesTheTasksToAQueueOfTheirOwnStep()
        {
            var bar = Bar(Task(102));

            bar.FindAll("button.button-action")[1].Click();

            bar.WaitForAssertion(() => Assert.Single(bar.FindAll("input[name='mm-wf-queue']")));
            Assert.Equal("SUB_2_REVIEW", _state.TargetQueueKey);
            Assert.Equal(15, _state.TargetQueueId);
            Assert.DoesNotContain(_api.Asked, a => a.StartsWith("api/Workflow?"));
        }

        [Fact]
        public void AnErrorKeepsTheDialogOpenWithTheGenericMessageForUsers()
        {
            var bar = Bar(Task(102));
            bar.Find("button.btn-success.button-action").Click();
            bar.WaitForAssertion(() => Assert.Equal(2, bar.FindAll("input[name='mm-wf-queue']").Count));
            bar.Find("#mm-wf-queue-11").Change(true);
            _api.Replies["api/Workflow/WorkflowRoute?sourceQueueId=10&targetQueueId=11&routeDirection=forward"] =
                "{\"status\":\"Error\",\"messages\":[{\"status\":\"Error\",\"description\":\"SQL timeout\"}]}";

            bar.FindAll(".modal-footer button").Single(b => b.TextContent.Contains("OK")).Click();

            bar.WaitForAssertion(() => Assert.Contains("We are sorry", bar.Find(".mm-save-summary").TextContent));
            Assert.DoesNotContain("SQL timeout", bar.Markup);
            Assert.False(_state.WorkflowChange);
            Assert.Contains(bar.FindAll(".modal-footer button"), b => b.TextContent.Contains("OK"));
        }
    }

    /// <summary>
    /// The fake server API that also keeps what was asked and the bodies posted.
    /// </summary>
    public class RecordingApi : FakeApi
    {
        public List<string> Asked { get; } = new();
        public List<string> Posted { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked.Add(request.RequestUri!.PathAndQuery.TrimStart('/'));
            if (request.Content != null)
                Posted.Add(await request.Content.ReadAsStringAsync(cancellationToken));
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
