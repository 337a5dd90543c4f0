/*
 * Renders the method form in one of three states: a loader while the method model is null, a "no
 * information" message when the model has no controls, and otherwise the full form. The full form
 * has a title area, an edit toggle, a validation summary, the control components resolved at run
 * time, and the save, wizard or grid-row buttons. BuildRenderTree hands sub-trees to
 * RenderDebugBody, RenderDebugActions, RenderErrorSummaryItem and RenderMethodFields, which all
 * read state kept by the other half of the partial class, such as Model, _nameButtonMode,
 * _readOnlyMode, _showButtons, isSaving and _visibleMethod. Each control component type is
 * resolved through GetControlType, which also rebuilds the ControlParameters dictionary that the
 * next DynamicComponent receives.
 */
#pragma warning disable S1135, S6962
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Identity;
using Metis.Domain.Common.Language;
using Metis.Domain.Enums;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Method;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Notifications;
using System.Linq.Expressions;
using System.Net.Http.Json;
using static System.Runtime.InteropServices.JavaScript.JSType;

#pragma warning restore S1135, S6962

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMMethodControlsManager : ComponentBase, IDisposable
    {
        /// <summary>
        /// Picks the layout from Model: null shows only the loader, a model with controls shows the
        /// whole form, and a model with zero controls shows NoInformationMessage. GetMethod always
        /// leaves a non-null model when it finishes, even after a failed load, so the loader branch
        /// is left once loading ends.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Model == null)
            {
                // Sequence numbers passed to the builder are fixed constants per call site, and
                // Blazor's diffing relies on them being stable between renders. A new element
                // therefore needs its own unused literal rather than a computed value. The numbers
                // here are unique across the file, helpers included; for example, RenderDebugBody
                // uses 3 to 66 inside the widget opened with 0 to 2.
                __builder.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(0);
                __builder.CloseComponent();
            }
            else if (Model.Controls.Count > 0)
            {
                __builder.OpenComponent<SharedUI.Shared.Common.Utilities.DebugWidget>(1);
                // The widget gets two fragments built from method groups: RenderDebugBody fills
                // its info panel and RenderDebugActions fills its menu.
                __builder.AddAttribute(2, "Body", (RenderFragment)RenderDebugBody);
                __builder.AddAttribute(67, "Actions", (RenderFragment)RenderDebugActions);
                __builder.CloseComponent();

                // Header row holding the page title, the heading, the screen-reader alert and the
                // first edit toggle.
                __builder.OpenElement(137, "div");
                __builder.AddAttribute(138, "class", "row mm-accordions__container");
                if (Model != null)
                {
                    if (ShowMethodName)
                    {
                        if (!IsWizard)
                        {
                            // The browser tab title is set only outside wizards. _idPageTitle is
                            // filled in OnAfterRenderAsync from the method name or the app name.
                            __builder.OpenComponent<PageTitle>(140);
                            __builder.AddAttribute(141, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(142, _idPageTitle)));
                            __builder.CloseComponent();
                        }

                        __builder.OpenElement(143, "div");
                        __builder.AddAttribute(144, "class", "col-12");
                        // A page added to the breadcrumb gets an h1 and an embedded one gets an
                        // h2. Both carry _idTitle, which OnAfterRenderAsync focuses on the first
                        // render.
                        if (AddtoBreadcrum)
                        {
                            __builder.OpenElement(146, "h1");
                            __builder.AddAttribute(147, "tabindex", "-1");
                            __builder.AddAttribute(148, "id", _idTitle);
                            // Falls back from the method name to the app name, then to an empty
                            // string.
                            __builder.AddContent(150, Model.Name ?? State?.AppName ?? string.Empty);
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(151, "h2");
                            __builder.AddAttribute(152, "tabindex", "-1");
                            __builder.AddAttribute(153, "id", _idTitle);
                            __builder.AddContent(155, Model.Name ?? State?.AppName ?? string.Empty);
                            __builder.CloseElement();
                        }

                        if (!string.IsNullOrEmpty(_titleMethod) || _showInitialAlert)
                        {
                            // dynamic title element for screen readers
                            __builder.OpenElement(156, "div");
                            // Invisible live region: opacity 0 hides it visually while its
                            // aria-label is still announced. For a method named "Invoice" the
                            // label is "Invoice action".
                            __builder.AddAttribute(157, "role", "alert");
                            __builder.AddAttribute(158, "aria-live", "assertive");
                            __builder.AddAttribute(159, "aria-busy", "false");
                            __builder.AddAttribute(160, "style", "opacity:0;");
                            __builder.AddAttribute(161, "aria-label", _titleMethod + " action");
                            __builder.CloseElement();
                            // Cleared during the render itself, so after the first pass the region
                            // is rendered only while _titleMethod is non-empty.
                            _showInitialAlert = false;
                        }
                        __builder.CloseElement();
                    }

                    if (_hasPrealoadedData)
                    {
                        // Shown when FindPreloadData found auto-saved values. Yes restores them
                        // through RecoveryAutoSaveData and No discards them through CleanAutoSave;
                        // both then make the hidden form visible.
                        __builder.OpenComponent<MMUnsavedChangesControl>(163);
                        __builder.AddAttribute(164, "OnYesClicked", EventCallback.Factory.Create(this, RecoveryAutoSaveData));
                        __builder.AddAttribute(165, "OnNoClicked", EventCallback.Factory.Create(this, CleanAutoSave));
                        __builder.CloseComponent();
                    }

                    // AREA CHANGE VIEW BUTTON
                    if ((Model?.Editable ?? false) || Editable)
                    {
                        // The edit toggle appears when either the loaded model or the
                        // EditableAttribute evaluation in EditableOptionReview allows editing.
                        __builder.OpenElement(166, "div");
                        // Right-aligned beside a visible title; left-aligned with a bottom margin
                        // when no title is shown.
                        __builder.AddAttribute(167, "class", "col-4 " + (ShowMethodName ? "text-right" : "text-left mb-1"));
                        __builder.OpenElement(169, "button");
                        __builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeModeReadOnlyAsync));
                        __builder.AddEventPreventDefaultAttribute(171, "onclick", true);
                        __builder.AddAttribute(172, "type", "submit");
                        // The current mode is carried by the button label. When the label equals
                        // the localized "Cancel Edit", the form is editable and the button gets
                        // the cancel style.
                        __builder.AddAttribute(173, "class", "btn mm-btn-light " + (_nameButtonMode == (string)Localizer["Cancel Edit"] ? " mm-btn-cancel" : ""));
                        __builder.AddAttribute(174, "aria-label", _nameButtonMode + " " + _titleMethod + " ");
                        // The pen icon appears only in read-only mode, where the label is the
                        // localized "Edit".
                        if (_nameButtonMode == (string)Localizer["Edit"])
                        {
                            __builder.AddMarkupContent(176, "<i class=\"fa-sharp fa-solid fa-pen\"></i>");
                        }
                        // we use this charater to place white space. (this space not is a normal space character)
                        __builder.AddContent(177, " \u00A0");
                        __builder.AddContent(178, _nameButtonMode);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();

                // Hidden debug line showing the control count and the validity flag, for example
                // "Controls: (5) | False".
                __builder.OpenElement(179, "div");
                __builder.AddAttribute(180, "class", "mm-debug-mode d-none");
                __builder.AddMarkupContent(182, "Controls: (");
                __builder.AddContent(183, Model?.Controls?.Count);
                __builder.AddContent(184, ") | ");
                __builder.AddContent(185, Model?.IsValid);
                __builder.CloseElement();

                __builder.OpenElement(186, "div");
                __builder.AddAttribute(187, "class", "row");
                __builder.OpenElement(189, "div");
                // In read-only mode on an editable method, this wrapper hides only the validation
                // summary, not the fields rendered after it.
                __builder.AddAttribute(190, "class", ((Model?.Editable ?? false) || Editable) && _readOnlyMode ? "d-none" : "");
                __builder.OpenElement(192, "div");
                // The box is shown only if Model.IsValid is already false and a fresh
                // IsValidMethod pass still finds an invalid control. IsValidMethod returns an
                // already completed task, so .Result does not wait, and it rewrites Model.IsValid
                // while rendering.
                __builder.AddAttribute(193, "class", "mm-messagebox mm-messagebox-error " + ((Model?.IsValid == false && IsValidMethod().Result == false) ? "" : "d-none"));
                __builder.AddAttribute(194, "role", "alert");
                __builder.OpenElement(196, "div");
                __builder.OpenElement(198, "div");
                // The id includes this instance's hash code, so several managers on one page get
                // distinct summaries. OnFocusValidationSummaryAsync passes the same hash code to
                // find this element.
                __builder.AddAttribute(199, "id", "mm-errors-summary-title-" + this.GetHashCode().ToString());
                __builder.AddAttribute(200, "class", "mm-errors-summary-title");
                __builder.AddAttribute(201, "tabindex", "0");
                __builder.AddMarkupContent(203, "<i class=\"fa-sharp fa-solid fa-circle-exclamation fa-2xl\"></i>");
                __builder.OpenElement(204, "p");
                __builder.AddContent(206, (string)Localizer["There is a problem"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(208, "div");
                __builder.AddAttribute(209, "class", "mm-errors-summary");
                __builder.OpenElement(211, "div");
                __builder.AddAttribute(212, "style", "color:black;");
                __builder.AddContent(214, (string)Localizer["Errors were found on this page:"]);
                __builder.CloseElement();
                __builder.OpenElement(216, "div");
                __builder.AddAttribute(217, "role", "list");
                if (Model != null)
                {
                    // Every control gets a list item through RenderErrorSummaryItem. Valid
                    // controls are kept but hidden with d-none, so the list follows validity
                    // changes without being rebuilt.
                    __builder.OpenComponent<Virtualize<BaseControl>>(219);
                    __builder.AddAttribute(220, "Items", Model?.Controls);
                    __builder.AddAttribute(221, "ChildContent", new RenderFragment<BaseControl>(RenderErrorSummaryItem));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                // Cascades the injected MLocalStorage to every field component rendered by
                // RenderMethodFields.
                __builder.OpenComponent<CascadingValue<MLocalStorage>>(232);
                __builder.AddAttribute(233, "Value", MethodStorage);
                __builder.AddAttribute(234, "ChildContent", (RenderFragment)RenderMethodFields);
                __builder.CloseComponent();
                __builder.CloseElement();

                if (Model != null)
                {
                    __builder.OpenElement(256, "div");
                    // Empty placeholder keyed by the method prefix, for example
                    // "mm-method-jscode-ABC".
                    __builder.AddAttribute(257, "id", "mm-method-jscode-" + Model?.Prefix);
                    __builder.CloseElement();

                    if (!IsWizard)
                    {
                        __builder.OpenElement(259, "div");
                        // The whole button bar is hidden while this method or a grid is saving.
                        // ShowMethod also keeps it hidden until the form is made visible.
                        __builder.AddAttribute(260, "class", "mm-method-buttons mt-4 " + (isSaving || (State?.IsSavingGrid ?? false) ? " d-none " : ""));
                        __builder.AddAttribute(261, "style", "margin-left: 1rem; " + ShowMethod());
                        // _showButtons is false in read-only mode, which removes save, cancel and
                        // row actions while the edit toggle further down stays.
                        if (_showButtons == true)
                        {
                            __builder.OpenElement(263, "button");
                            __builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitMethodAsync));
                            __builder.AddEventPreventDefaultAttribute(265, "onclick", true);
                            __builder.AddAttribute(266, "type", "submit");
                            __builder.AddAttribute(267, "class", "mm-button btn mm-btn-light");
                            // The id combines Key and NodeId, for example "onsubmit-TASK-42"; with
                            // a null Key it reads "onsubmit--42".
                            __builder.AddAttribute(268, "id", $"onsubmit-{Key}-{NodeId}");
                            // SaveButtonLabel is a localization key, set in GetMethod: "Save" for
                            // GridMethodEditor, otherwise the model's SaveButtonText.
                            __builder.AddContent(270, (string)Localizer[SaveButtonLabel]);
                            __builder.CloseElement();

                            // Cancel, which navigates two path segments up, exists only for pages
                            // in the breadcrumb.
                            if (AddtoBreadcrum)
                            {
                                __builder.OpenElement(271, "button");
                                __builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelMethodAsync));
                                __builder.AddEventPreventDefaultAttribute(273, "onclick", true);
                                __builder.AddAttribute(274, "class", "mm-button btn mm-btn-light");
                                __builder.AddContent(276, (string)Localizer["Cancel"]);
                                __builder.CloseElement();
                            }

                            // Row action buttons appear only when the method is opened as a grid
                            // editor. The kind is lower-cased first, so "GridEditor" and
                            // "grideditor" both match.
                            switch (StartKind.ToLowerInvariant())
                            {
                                case "grideditor":
                                case "gridmethodeditor":

                                    if (GridRowActions is not null && GridRowActions.Count > 0)
                                    {
                                        foreach (ActionButton action in GridRowActions)
                                        {
                                            // Actions without a DisplayKey are skipped; the text
                                            // shown is action.Name.
                                            if (!string.IsNullOrWhiteSpace(action.DisplayKey))
                                            {
                                                __builder.OpenElement(277, "button");
                                                // C# foreach gives each iteration its own action
                                                // variable, so each button's lambda passes its own
                                                // action to RowActionsHandleButton.
                                                __builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowActionsHandleButton(action)));
                                                __builder.AddEventPreventDefaultAttribute(279, "onclick", true);
                                                __builder.AddAttribute(280, "type", "button");
                                                __builder.AddAttribute(281, "class", "mm-button btn mm-btn-light");
                                                __builder.AddContent(283, action.Name);
                                                __builder.CloseElement();
                                            }
                                        }
                                    }

                                    break;
                            }
                        }

                        // Second edit toggle at the bottom of the form. ShowSecondEditButton hides
                        // it unless the method has more than six controls.
                        if ((Model?.Editable ?? false) || Editable)
                        {
                            __builder.OpenElement(284, "button");
                            __builder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeModeReadOnlyAsync));
                            __builder.AddEventPreventDefaultAttribute(286, "onclick", true);
                            __builder.AddAttribute(287, "type", "submit");
                            __builder.AddAttribute(288, "class", "mm-button btn mm-btn-light " + ShowSecondEditButton());
                            if (_nameButtonMode == (string)Localizer["Edit"])
                            {
                                __builder.AddMarkupContent(290, "<i class=\"fa-sharp fa-solid fa-pen\"></i>");
                            }
                            // we use this charater to place white space. (this space not is a normal space character)
                            __builder.AddContent(291, " \u00A0");
                            __builder.AddContent(292, _nameButtonMode);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Wizard steps replace the save bar with four columns: Previous, Cancel,
                        // Save and Next or Finish.
                        __builder.OpenElement(293, "div");
                        __builder.AddAttribute(294, "class", isSaving || (State?.IsSavingGrid ?? false) ? " d-none " : "");
                        __builder.AddAttribute(295, "style", "margin-left: 1rem; " + ShowMethod());

                        __builder.OpenElement(297, "div");
                        __builder.AddAttribute(298, "class", "row mm-wizard-btn-group");

                        __builder.OpenElement(300, "div");
                        __builder.AddAttribute(301, "class", "col-md-3 col-6");
                        // On the first step the Previous button is rendered disabled.
                        if (IsWizardFirstStep)
                        {
                            __builder.OpenElement(303, "button");
                            __builder.AddAttribute(304, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs o) => onWizardPrevius(Model)));
                            __builder.AddEventPreventDefaultAttribute(305, "onclick", true);
                            __builder.AddAttribute(306, "type", "submit");
                            __builder.AddAttribute(307, "class", "btn mm-btn--secondary");
                            __builder.AddAttribute(308, "disabled");
                            __builder.AddContent(310, (string)Localizer["Previous"]);
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(311, "button");
                            __builder.AddAttribute(312, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs o) => onWizardPrevius(Model)));
                            __builder.AddEventPreventDefaultAttribute(313, "onclick", true);
                            __builder.AddAttribute(314, "type", "submit");
                            __builder.AddAttribute(315, "class", "btn mm-btn--secondary");
                            __builder.AddContent(317, (string)Localizer["Previous"]);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();

                        __builder.OpenElement(319, "div");
                        __builder.AddAttribute(320, "class", "col-md-3 col-6");
                        __builder.OpenElement(322, "button");
                        __builder.AddAttribute(323, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onWizardCancel));
                        __builder.AddEventPreventDefaultAttribute(324, "onclick", true);
                        __builder.AddAttribute(325, "type", "submit");
                        __builder.AddAttribute(326, "class", "btn mm-btn--secondary");
                        __builder.AddContent(328, (string)Localizer["Cancel"]);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(330, "div");
                        __builder.AddAttribute(331, "class", "col-md-3 col-6");
                        __builder.OpenElement(333, "button");
                        // Save stays on the current step because toNext is false. The last button
                        // passes toNext true, either to move on or, on the end step, to finish.
                        __builder.AddAttribute(334, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs o) => onWizardSave(Model, false, IsWizardEndStep)));
                        __builder.AddEventPreventDefaultAttribute(335, "onclick", true);
                        __builder.AddAttribute(336, "type", "submit");
                        __builder.AddAttribute(337, "class", "btn mm-btn--secondary");
                        __builder.AddContent(339, (string)Localizer["Save"]);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(341, "div");
                        __builder.AddAttribute(342, "class", "col-md-3 col-6");
                        __builder.OpenElement(344, "button");
                        __builder.AddAttribute(345, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs o) => onWizardSave(Model, true, IsWizardEndStep)));
                        __builder.AddEventPreventDefaultAttribute(346, "onclick", true);
                        __builder.AddAttribute(347, "type", "submit");
                        // On the end step the last button turns green, widens and reads "Finish
                        // Wizard"; earlier steps read "Next".
                        __builder.AddAttribute(348, "class", "btn " + (IsWizardEndStep ? " btn-success " : " mm-btn--secondary "));
                        __builder.AddAttribute(349, "style", IsWizardEndStep ? "width:10rem;" : "");
                        __builder.AddContent(351, IsWizardEndStep ? (string)Localizer["Finish Wizard"] : (string)Localizer["Next"]);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }

                // The saving modal appears only for saves started here. Saves driven by a
                // container, marked by ExternalSaveFlag, run without it.
                if (isSaving && ExternalSaveFlag == false)
                {
                    __builder.OpenComponent<SharedUI.Shared.Methods.Controls.Common.SaveMethod.MMMethodSaveLoadingModal>(352);
                    __builder.AddAttribute(353, "MultipleWFResult", _workflowResults);
                    __builder.AddAttribute(354, "MehtodName", Model?.Name);
                    __builder.AddAttribute(355, "WFResult", WorkflowResult);
                    // The modal reports back through OnSavingContinue to OnSaving, which processes
                    // WorkflowResult and clears isSaving.
                    __builder.AddAttribute(356, "OnSavingContinue", EventCallback.Factory.Create<bool>(this, OnSaving));
                    __builder.AddAttribute(357, "IsExternalSave", ExternalSaveFlag);
                    // WaitNextWFResult is true while a container is still saving its accordions,
                    // and _workflowResults collects their messages.
                    __builder.AddAttribute(358, "WaitingResponses", WaitNextWFResult);
                    __builder.CloseComponent();
                }
            }
            else
            {
                // Info style when opened from a view, warning style otherwise. TraceIfNull is a
                // localization key.
                __builder.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(359);
                __builder.AddAttribute(360, "Type", IsFromView ? "info" : "warning");
                __builder.AddAttribute(361, "Message", (string)Localizer[TraceIfNull]);
                __builder.CloseComponent();
            }
        }

        /// <summary>
        /// Lists identifying values of the model and of this component for the debug widget. It is
        /// used only inside the branch where Model has controls.
        /// </summary>
        private void RenderDebugBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "p");
            builder.AddMarkupContent(5, "<strong>Hash Code:</strong> ");
            builder.AddContent(6, ((object)Model).GetHashCode());
            builder.CloseElement();
            builder.OpenElement(8, "p");
            builder.AddMarkupContent(10, "<strong>MethodOid:</strong> ");
            builder.AddContent(11, Model.Oid);
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddMarkupContent(15, "<strong>Acid:</strong> ");
            builder.AddContent(16, Model.Acid);
            builder.CloseElement();
            builder.OpenElement(18, "p");
            builder.AddMarkupContent(20, "<strong>DisplayKey:</strong> ");
            builder.AddContent(21, Model.DisplayKey);
            builder.CloseElement();
            builder.OpenElement(23, "p");
            builder.AddMarkupContent(25, "<strong>ContextXpath:</strong> ");
            builder.AddContent(26, ContextXpath);
            builder.CloseElement();
            builder.OpenElement(28, "p");
            builder.AddMarkupContent(30, "<strong>ContextIdentity:</strong> ");
            builder.AddContent(31, ContextIdentity);
            builder.CloseElement();
            builder.OpenElement(33, "p");
            builder.AddMarkupContent(35, "<strong>ProcedureKey:</strong> ");
            builder.AddContent(36, Model.ProcedureKey);
            builder.CloseElement();
            builder.OpenElement(38, "p");
            builder.AddMarkupContent(40, "<strong>NodeId:</strong> ");
            builder.AddContent(41, NodeId);
            builder.CloseElement();
            builder.OpenElement(43, "p");
            builder.AddMarkupContent(45, "<strong>Editable:</strong> ");
            builder.AddContent(46, Editable);
            builder.CloseElement();
            builder.OpenElement(48, "p");
            builder.AddMarkupContent(50, "<strong>Model.Editable</strong>: ");
            builder.AddContent(51, Model?.Editable);
            builder.CloseElement();
            builder.OpenElement(53, "p");
            builder.AddMarkupContent(55, "<strong>Mode:</strong> ");
            builder.AddContent(56, Mode);
            builder.CloseElement();

            // Lists each grid component registered in _razorGridControls with its id and the
            // display name of its control; null entries are skipped.
            if (_razorGridControls.Count > 0)
            {
                builder.OpenElement(57, "p");
                builder.AddMarkupContent(59, "<strong>_razorGridControls.Count:</strong> ");
                builder.AddContent(60, _razorGridControls.Count);
                builder.CloseElement();

                foreach (var gridControl in _razorGridControls)
                {
                    if (gridControl != null)
                    {
                        builder.OpenElement(61, "p");
                        builder.AddMarkupContent(63, "<strong>gridControlOid:</strong> ");
                        builder.AddContent(64, gridControl.GetId());
                        builder.AddContent(65, " | ");
                        builder.AddContent(66, gridControl.Parameters?.Control.DisplayName);
                        builder.CloseElement();
                    }
                }
            }
        }

        /// <summary>
        /// Debug menu entries. Most handlers copy data to the clipboard through JS helpers, while
        /// SaveGAcc runs the accordion save path.
        /// </summary>
        private void RenderDebugActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(68, "li");
            builder.OpenElement(70, "a");
            builder.AddAttribute(71, "class", "dropdown-item");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsSaveValues));
            builder.AddContent(74, "Copy values as save");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(76, "li");
            builder.OpenElement(78, "a");
            builder.AddAttribute(79, "class", "dropdown-item");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyDisplayKey));
            builder.AddContent(82, "Copy DisplayKey");
            builder.CloseElement();
            builder.CloseElement();

            // ProcedureKey entries appear only when the key passes IsUseful and is not the literal
            // "NONE".
            if (Model.ProcedureKey.IsUseful() && Model.ProcedureKey != "NONE")
            {
                builder.OpenElement(83, "li");
                builder.OpenElement(85, "a");
                builder.AddAttribute(86, "class", "dropdown-item");
                builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyProcedureKey));
                builder.AddContent(89, "Copy ProcedureKey");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(91, "li");
                builder.OpenElement(93, "a");
                builder.AddAttribute(94, "class", "dropdown-item");
                builder.AddAttribute(95, "href", "/wfview/" + Model.ProcedureKey);
                builder.AddAttribute(96, "target", "_blank");
                builder.AddContent(98, "Open with WF Explorer");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(99, "li");
            builder.OpenElement(101, "a");
            builder.AddAttribute(102, "class", "dropdown-item");
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyScriptJs));
            builder.AddContent(105, "Copy script js");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(107, "li");
            builder.OpenElement(109, "a");
            builder.AddAttribute(110, "class", "dropdown-item");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCtxInfo));
            builder.AddContent(113, "Copy ctx info");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "li");
            builder.OpenElement(117, "a");
            builder.AddAttribute(118, "class", "dropdown-item");
            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveGAcc));
            builder.AddContent(121, "SaveGAcc");
            builder.CloseElement();
            builder.CloseElement();

            // Static markup entries with no click handler.
            builder.AddMarkupContent(123, "<li><a class=\"dropdown-item\">Copy as MOMF Test</a></li>");
            builder.AddMarkupContent(124, "<li><a class=\"dropdown-item\">Copy as Postman MM Request</a></li>");
            builder.AddMarkupContent(125, "<li><a class=\"dropdown-item\">Copy as Postman Fenix Request</a></li>");
            builder.AddMarkupContent(126, "<li><a class=\"dropdown-item\">Copy all info</a></li>");
            builder.AddMarkupContent(127, "<li><a class=\"dropdown-item\">Fill Dummy Data</a></li>");
            builder.AddMarkupContent(128, "<li><a class=\"dropdown-item\">Open with metis maker</a></li>");

            // The node view link appears only for a positive NodeId; SourceNodeDetailUrl builds
            // "/nodeview/{NodeId}".
            if (NodeId > 0)
            {
                builder.OpenElement(129, "li");
                builder.OpenElement(131, "a");
                builder.AddAttribute(132, "class", "dropdown-item");
                builder.AddAttribute(133, "href", SourceNodeDetailUrl());
                builder.AddAttribute(134, "target", "_blank");
                builder.AddContent(136, "Open with node view");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds one fragment per control for the Virtualize list. GetDataField supplies the id
        /// that MMSumaryErrors links to, which for an HtmlControl points at the rich text editable
        /// area.
        /// </summary>
        private RenderFragment RenderErrorSummaryItem(BaseControl control) => builder =>
        {
            builder.OpenElement(222, "div");
            builder.AddAttribute(223, "role", "listitem");
            builder.AddAttribute(224, "class", "mm-summary-error-item " + (control.IsValidControl ? "d-none" : ""));
            var id = GetDataField(control);
            builder.OpenComponent<MMSumaryErrors>(226);
            builder.AddAttribute(227, "Key", control.Key);
            builder.AddAttribute(228, "Id", id);
            builder.AddAttribute(229, "Name", control.DisplayName);
            builder.AddAttribute(230, "ErrorMessage", control.ValidationErrorMessage);
            builder.CloseComponent();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders the field area: a loader while loading, a completion announcement, then each
        /// control, either at top level or inside the MMHeadingControl of the nearest heading
        /// before it.
        /// </summary>
        private void RenderMethodFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(235, "div");
            // Without a model, the class suffix is a fresh Guid on every render.
            builder.AddAttribute(236, "class", "mm-method-fields mm-method-fields-" + (Model?.Prefix ?? Guid.NewGuid().ToString()));
            // ShowMethod hides the fields with display:none while the unsaved-data prompt is
            // pending.
            builder.AddAttribute(237, "style", ShowMethod());

            // The loader stays until OnAfterRenderAsync clears showLoader, so it can appear above
            // the fields.
            if (showLoader || Model == null)
            {
                builder.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(239);
                builder.CloseComponent();
            }

            if (Model != null && Model?.Controls?.Count > 0)
            {
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "role", "alert");
                builder.AddAttribute(242, "aria-live", "assertive");
                builder.AddAttribute(243, "aria-busy", "false");
                builder.AddAttribute(244, "aria-label", (string)Localizer["Completed loading"]);
                builder.CloseElement();

                bool areHeading = false;
                for (int i = 0; i < Model.Controls.Count; i++)
                {
                    var control = Model.Controls[i];

                    // Input controls whose MaxLength is zero or negative get a default from
                    // ReviewMaxLength.
                    var inputControl = control as InputControlBase;
                    if (inputControl is not null)
                    {
                        ReviewMaxLength(inputControl);
                    }

                    // Once any heading is seen, areHeading stays true in this loop, so later
                    // non-heading controls are not rendered at top level; a heading's fragment
                    // renders them instead.
                    if (control.IsHeader())
                    {
                        areHeading = true;
                        var baseId = "accordion-button-id-" + control.Key;
                        // The heading gets its own parameters, with ControlChange as its change
                        // callback so that edits refresh Model.IsValid.
                        var paramsAc = new MMParametersControl()
                        {
                            Control = control,
                            OnControlChange = EventCallback.Factory.Create(this, ControlChange)
                        };

                        builder.OpenComponent<MMHeadingControl>(246);
                        builder.AddAttribute(247, "Parameters", paramsAc);
                        builder.AddAttribute(248, "Id", baseId);
                        // The fragment runs when the heading component renders its content, not
                        // during this loop.
                        builder.AddAttribute(249, "HContent", (RenderFragment)(headingBuilder =>
                        {
                            var incremental = 0;
                            var handleHeading = false;
                            // Scans the whole control list: it skips up to this heading's Key,
                            // then renders each following control until the next HeadingControl.
                            // For example, with controls [H1, A, B, H2, C], where H1 and H2 are
                            // headings, H1 renders A and B and H2 renders C.
                            foreach (var item in Model.Controls)
                            {
                                if (control.Key.Equals(item.Key))
                                {
                                    handleHeading = true;
                                    continue;
                                }

                                if (!handleHeading)
                                {
                                    continue;
                                }

                                if (item is HeadingControl)
                                {
                                    areHeading = false;
                                    break;
                                }

                                // GetControlType also rebuilds ControlParameters for this item, so
                                // it must run before the attribute below reads that dictionary.
                                var typeOfControlHeaded = GetControlType(item);
                                if (typeOfControlHeaded.Name != "MMHeadingControl")
                                {
                                    headingBuilder.OpenComponent<DynamicComponent>(250);
                                    headingBuilder.AddAttribute(251, "Type", typeOfControlHeaded);
                                    headingBuilder.AddAttribute(252, "Parameters", ControlParameters);
                                    headingBuilder.CloseComponent();
                                }

                                incremental += 1;
                            }

                            i = i + incremental;
                        }));
                        builder.CloseComponent();
                    }
                    else
                    {
                        // Controls before the first heading are rendered directly here.
                        if (!areHeading)
                        {
                            try
                            {
                                // As in the heading fragment, GetControlType fills
                                // ControlParameters for this control before the DynamicComponent
                                // receives it. If resolving one control throws, the error is
                                // logged and the loop moves on.
                                var typeOfControl = GetControlType(control);
                                if (typeOfControl.Name != "MMHeadingControl")
                                {
                                    builder.OpenComponent<DynamicComponent>(253);
                                    builder.AddAttribute(254, "Type", typeOfControl);
                                    builder.AddAttribute(255, "Parameters", ControlParameters);
                                    builder.CloseComponent();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }

            builder.CloseElement();
        }
    }
}
