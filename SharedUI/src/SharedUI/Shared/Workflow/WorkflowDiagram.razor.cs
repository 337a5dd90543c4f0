/*
 * Renders a collapsible horizontal timeline of workflow route steps that shows at most eleven of
 * them. OnInitialized picks the window of steps from HistorySteps once, based on where the active
 * step sits. BuildRenderTree then writes a toggle button, the step points and, when steps are left
 * out, a "+N" marker produced by BuildHiddenStepsMarker. A click on the button flips _isSelected,
 * which only swaps the arrow icon and the label. The panel itself opens and closes through
 * Bootstrap collapse attributes in the browser.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Workflow
{
    public class WorkflowDiagram : ComponentBase
    {
        [Parameter]
        public List<RouteStepInfoVM> HistorySteps { get; set; } = new();

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }


        private const string ArrowOpen = "right fa-solid fa-circle-chevron-down";
        private const string ArrowClose = "right fa-solid fa-circle-chevron-down fa-rotate-180";
        private bool _isSelected = false;

        private int _currentStep;

        private readonly int _displayLimit = 11;

        public List<RouteStepInfoVM> DisplayedSteps = new();
        private int _remainingStepsCount;

        protected override void OnInitialized()
        {
            // One-based position of the first active step. FindIndex gives -1 when no step is
            // active, so the value becomes 0 and the first window is used.
            _currentStep = HistorySteps.FindIndex(step => step.IsActive) + 1;
            // This is negative when there are fewer than eleven steps, and markers are drawn only
            // when it is above zero.
            _remainingStepsCount = HistorySteps.Count - _displayLimit;

            // Example: with 15 steps and the active one at index 12, _currentStep is 13 and
            // _remainingStepsCount is 4, so indices 4 to 14 (the last eleven) are shown. With
            // exactly eleven steps the count is 0 and Skip(0) keeps them all.
            if (_currentStep >= _displayLimit)
            {
                DisplayedSteps = HistorySteps
                                    .Skip(_remainingStepsCount)
                                    .Take(_displayLimit)
                                    .ToList();
            }
            else
            {
                // Take also works on lists shorter than the limit and returns them whole.
                DisplayedSteps = HistorySteps.Take(_displayLimit).ToList();
            }
        }

        /// <summary>
        /// The click callback re-renders the component afterwards, so the icon and label are
        /// redrawn from the new value.
        /// </summary>
        private void Selected()
        {
            _isSelected = !_isSelected;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both texts are fetched because the aria-label and the visible text both depend on
            // _isSelected.
            string showDetailText = Localizer["Learn more about workflow steps"].Value;
            string hideDetailText = Localizer["Hide step detail"].Value;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-workflow-option col-12");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btn-block button-action me-md-2");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "data-bs-toggle", "collapse");
            builder.AddAttribute(6, "data-bs-target", "#collapseExample");
            builder.AddAttribute(7, "aria-expanded", "false");
            builder.AddAttribute(8, "aria-controls", "collapseExample");
            builder.AddAttribute(9, "style", "text-align:left");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Selected));
            builder.AddAttribute(11, "aria-label", _isSelected ? hideDetailText : showDetailText);

            // The two branches use distinct sequence numbers, so the diff treats the open and
            // closed icons as separate frames.
            if (_isSelected)
            {
                builder.OpenElement(12, "i");
                builder.AddAttribute(13, "class", ArrowClose);
                builder.CloseElement();
                builder.AddContent(14, hideDetailText);
            }
            else
            {
                builder.OpenElement(15, "i");
                builder.AddAttribute(16, "class", ArrowOpen);
                builder.CloseElement();
                builder.AddContent(17, showDetailText);
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "collapse");
            builder.AddAttribute(20, "id", "collapseExample");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card card-body");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "mm-stepsline");
            builder.AddAttribute(25, "role", "list");

            // When the window sits at the end of the list, the hidden steps come before it, so the
            // marker is drawn first.
            if (_currentStep >= _displayLimit && _remainingStepsCount > 0)
            {
                BuildHiddenStepsMarker(builder, 26, "previous");
            }

            // Numbers count from the start of the shown window, not from the start of
            // HistorySteps.
            int stepNumber = 1;
            foreach (RouteStepInfoVM step in DisplayedSteps)
            {
                string stepLabel = $"{step.Name} {stepNumber} of {DisplayedSteps.Count + 1}";

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "role", "listitem");
                // States that don't apply leave extra spaces in the class string, which the
                // browser ignores.
                builder.AddAttribute(29, "class", "mm-step-point " + (step.IsCompleted ? "mm-step-completed" : "") + " " + (step.IsActive ? "mm-step-active" : ""));
                builder.AddAttribute(30, "tabindex", "0");
                builder.AddAttribute(31, "title", step.Name);
                builder.AddAttribute(32, "data-toggle", "tooltip");
                builder.AddAttribute(33, "data-placement", "top");

                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "style", "opacity:0;");
                builder.AddAttribute(36, "aria-label", stepLabel);
                builder.AddContent(37, stepLabel);
                builder.CloseElement();

                builder.CloseElement();
                stepNumber++;
            }

            // When the window sits at the start, the hidden steps follow it, so the marker goes
            // last.
            if (_currentStep < _displayLimit && _remainingStepsCount > 0)
            {
                BuildHiddenStepsMarker(builder, 38, "more");
            }

            // The connecting line is added after the points, inside the same list container.
            builder.AddMarkupContent(39, "<div class=\"mm-steps-conectionline\"></div>");

            // Closes the step list, the card body and the collapse panel, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The region gives the helper its own sequence numbering from 0, so calling it at 26 and
        /// 38 does not clash with the caller's numbers. The count shown is the number of steps left
        /// outside the window.
        /// </summary>
        private void BuildHiddenStepsMarker(RenderTreeBuilder builder, int sequence, string direction)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-last-step");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "role", "listitem");
            builder.AddAttribute(4, "class", "mm-message");
            builder.AddAttribute(5, "aria-label", _remainingStepsCount + " " + direction + " steps");
            builder.AddAttribute(6, "tabindex", "0");
            builder.AddAttribute(7, "data-toggle", "tooltip");
            builder.AddAttribute(8, "title", "+" + _remainingStepsCount + " " + direction + " steps");
            builder.AddContent(9, "+");
            builder.AddContent(10, _remainingStepsCount);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
