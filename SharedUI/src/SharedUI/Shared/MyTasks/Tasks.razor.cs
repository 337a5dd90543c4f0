/*
 * Hosts the task list view, re-rendering whenever the shared MMAppState raises ChangeState and
 * keeping the last list of selected tasks reported to it.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using Metis.WebUI.Shared.MyTasks;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.MyTasks
{
    public partial class Tasks:ComponentBase, IDisposable
    {
        [Inject] private MMAppState State { get; set; }
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; }
        private List<TaskDto> _selectedTasks= new List<TaskDto>();
        protected override Task OnInitializedAsync()
        {
            // This subscription must be matched by the removal in Dispose, otherwise the app state
            // keeps a reference to this component after it is gone.
            State.ChangeState += StateHasChanged;
            return base.OnInitializedAsync();
        }
        protected override void OnParametersSet()
        {

        }

        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {

        }
        private void  GetSelectedTasks( List<TaskDto> tasks)
        {
            // Keeps the list reference as passed, replacing any earlier selection.
            _selectedTasks = tasks;
        }
        private void PagerHandler(PagerDto pagerInfo)
        {

        }
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
    }

}
