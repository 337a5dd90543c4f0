/*
 * Renders a grid cell as a checkbox bound to a CeldValue, followed by a paragraph of cell state
 * for debugging. On initialization the checked state comes from the edited value if the cell is
 * dirty, or from the stored value if not, and the validator's row-validation callback is captured.
 * Each change writes the new bool into the cell, marks it dirty and notifies the validator when
 * the cell reports a change, and re-validates required columns. Validation results feed back into
 * the CSS classes used on the next render.
 */
using Metis.Domain.Common.Extensions;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;
using System;
using System.Collections.Generic;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    public class MMBoolean : ComponentBase
    {
        Dictionary<string, object> Atributos;
		
        [Parameter]
        public string DescribedBy { get; set; }

        [Parameter]
        public string ControlId { get; set; }

        [Parameter]
        public bool Valor { get; set; } = false;

        [Parameter]
        public CeldValue Celda { get; set; }

        [Parameter]
        public MetisColumn RowColumn { get; set; }

        [Parameter]
        public MGridValidator GridValidator { get; set; }

        [Parameter]
        public bool IsRecovered { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        /// <summary>
        /// Stays the default, empty callback unless a GridValidator is supplied in OnInitialized,
        /// so invoking it then does nothing.
        /// </summary>
        EventCallback<CeldValue> OnBlurValidation { get; set; }

        /// <summary>
        /// CSS class for the wrapping span: ValidaCelda sets it to "e-error" when the cell is
        /// invalid and clears it when the cell is valid.
        /// </summary>
        string csValidation = "";

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = default;

        [Inject]
        MMAppState State { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the renderer can match the same elements
            // across renders.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", csValidation);
            builder.OpenElement(2, "input");
            // An invalid cell also gets mm-is-invalid on the input itself, independent of
            // csValidation.
            builder.AddAttribute(3, "class", "mm-grid_checkbox_input " + (Celda.Valid ? "" : " mm-is-invalid "));
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "aria-labelledby", DescribedBy);
            builder.AddAttribute(6, "checked", Valor);
            // Each change runs ChangedValue, which updates the cell and may re-validate it.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangedValue));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n");

            builder.OpenElement(9, "p");
            // The debug details are always rendered but hidden with d-none unless the app state is
            // in debug mode.
            builder.AddAttribute(10, "class", State.IsDebugMode ? "" : "d-none");
            builder.AddMarkupContent(11, "\r\n    Required: ");
            builder.AddContent(12, RowColumn.Required);
            builder.AddMarkupContent(13, "\r\n    Value: ");
            builder.AddContent(14, Celda.Value);
            builder.AddMarkupContent(15, "\r\n    EditedValue: ");
            builder.AddContent(16, Celda.EditedValue);
            builder.AddMarkupContent(17, "\r\n    Dirty: ");
            builder.AddContent(18, Celda.Dirty);
            builder.AddMarkupContent(19, "\r\n    Valid: ");
            builder.AddContent(20, Celda.Valid);
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            Atributos = new Dictionary<string, object>();
            Atributos.Add("aria-labelledby", DescribedBy);

            // A dirty cell shows the user's pending edit and a clean one shows the stored value;
            // null in either case is treated as false.
            if (Celda.Dirty)
            {
                Valor = Convert.ToBoolean(Celda.EditedValue ?? false);
            }
            else
            {
                Valor = Convert.ToBoolean(Celda.Value ?? false);
            }

            if (GridValidator != null)
            {
                OnBlurValidation = GridValidator.OnRowValidation;
            }
        }

        void ChangedValue(ChangeEventArgs valor)
        {
            // For a checkbox the event value is the new checked state, for example true when the
            // user ticks it.
            Valor = Convert.ToBoolean(valor.Value);
            Celda.EditedValue = Valor;
            // Dirty is set and the validator notified only when the cell reports that its value
            // changed.
            if (Celda.IsValueChanged<bool>())
            {
                Celda.Dirty= true;
                OnBlurValidation.InvokeAsync(Celda);
            }
            if (RowColumn.Required) { ValidaCelda(); }
        }

        private void OnBlur()
        {
            if (RowColumn.Required) { ValidaCelda(); }
        }

        private void ValidaCelda()
        {
            // An edited value that is blank after trimming counts as missing.
            if (Celda.EditedValue.ToString().Trim() == "")
            {
                Celda.Valid = false;
                Celda.ValidationMessage = $"{Localizer["Required Field"]}";
            }
            else
            {
                // Otherwise validity equals the value itself, so a required checkbox is valid only
                // when ticked: unticking gives false, so Valid is false and the Required Field
                // message is set.
                Celda.Valid = Convert.ToBoolean(Celda.EditedValue);
                if (!Celda.Valid)
                {
                    Celda.ValidationMessage = $"{Localizer["Required Field"]}";
                }
            }

            if (!Celda.Valid)
            {
                csValidation = "e-error";

            }
            else
            {
                csValidation = "";
                Celda.ValidationMessage = null;
            }

            // The validator gets the result, and the re-render shows the updated span class and
            // input class.
            OnBlurValidation.InvokeAsync(Celda);
            StateHasChanged();
        }
    }
}
