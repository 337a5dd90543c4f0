/*
 * Code-behind for a wizard step list whose parent supplies the steps, current position, wizard
 * definition and app state as parameters. The wizard's Version attribute is read on initialization
 * and again whenever parameters change, and selecting a step resets the saved index before passing
 * the chosen step number to the parent's callback.
 */
using Blazored.Toast.Services;
using Metis.Domain.Common.Language;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.Wizard
{
    public partial class MethodWizardSteps : ComponentBase
    {
        [Parameter] public List<Step> Steps { get; set; }

        [Parameter] public int? CurrentIndex { get; set; }

        [Parameter] public string? CurrentKey { get; set; }

        [Parameter] public string? XmlWizard { get; set; }

        [Parameter] public string? NodeType { get; set; }

        [Parameter] public Metis.Domain.Common.Language.Wizard Wizard { get; set; }

        private string? WizardVersion { get; set; }

        [Parameter] public EventCallback<int> OnStepSelected { get; set; }
        
        [Parameter] public MMAppState State { get; set; }
        [Parameter] public int? SavedIndex { get; set; } = 0;
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        [Inject] IToastService toastService { get; set; } = null!;
        public string? AlertMessage { get; set; }
        
        private bool isDebug = false;
        private string CurrentStep = string.Empty;
        private int? CurrentNumberStep = 1;

        protected override void OnInitialized()
        {
            WizardVersion = Wizard?.GetAttributeValue("Version", "1.0");
            isDebug = false;
            base.OnInitialized();
        }
        protected override void OnParametersSet()
        {
            // Repeated here because OnInitialized runs only once, so a new Wizard from the parent
            // would otherwise leave a stale version; a null Wizard gives null, a missing attribute
            // gives 1.0.
            WizardVersion = Wizard?.GetAttributeValue("Version", "1.0");
            base.OnParametersSet();
        }
        private bool showInitialAlert = true;
        void StepSelected(int step)
        {
            SavedIndex = 0;
            OnStepSelected.InvokeAsync(step);
        }
    }
}
