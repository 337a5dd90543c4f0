/*
 * Backs a text-cell editor inside a grid. On initialization it builds the input's attribute
 * dictionary, writes a default maximum length into the column when needed, and loads the cell's
 * current text. Change events copy the text into Celda.EditedValue, refresh the character count,
 * mark the cell dirty when it differs from Celda.Value and invoke OnBlurValidation. ValidaCelda
 * applies the required, maximum-length and minimum-length rules in turn, so a later failure
 * overwrites an earlier message, then sets the error class and re-renders.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Inputs;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components.Web;
using System;
using SharedUI.Shared.Methods.Controls.Common;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls.Grid

{
    public partial class MMGText
    {

        [Parameter] public bool ReadOnly { get; set; } = false;

        private string csValidation = "";
        private string CharCount = "0";
        [Parameter] public string PlaceHolder { get; set; }

        private string Valor { get; set; }
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Parameter] public CeldValue Celda { get; set; }

        [Parameter] public string ControlId { get; set; }
        [Parameter] public string DescribedBy { get; set; }
        [Parameter] public string BindingValue { get; set; }

        private Dictionary<string, object> Atributos;



        [Parameter] public MGridValidator GridValidator { get; set; }
        [Parameter] public bool IsRecovered { get; set; }
        private EventCallback<CeldValue> OnBlurValidation { get; set; }

        [Parameter] public MetisColumn RowColumn { get; set; }
        [Parameter] public bool LargeText { get; set; } = false;



        protected override void OnInitialized()
        {
            Atributos = new Dictionary<string, object>();
            Atributos.Add("aria-labelledby", DescribedBy);
            // A missing, zero or negative MaxLength is replaced with "3000" on the column object
            // itself, so ValidaCelda later checks the same limit the input enforces.
            if (RowColumn.MaxLength != null)
            {
                if (Convert.ToInt32(RowColumn.MaxLength) > 0)
                {
                    Atributos.Add("maxlength", RowColumn.MaxLength);
                }
                else
                {
                    RowColumn.MaxLength = "3000";
                    Atributos.Add("maxlength", RowColumn.MaxLength);
                }
            }
            else
            {
                RowColumn.MaxLength = "3000";
                Atributos.Add("maxlength", RowColumn.MaxLength);

            }
            // A dirty cell keeps its pending edit when the component is rebuilt; otherwise the
            // stored value is shown. Either way EditedValue is set so validation sees the
            // displayed text.
            if (Celda.Dirty)
            {
                Valor = Convert.ToString(Celda.EditedValue);
            }
            else
            {
                Valor =Convert.ToString( Celda.Value);
            }
            Celda.EditedValue = Valor;
            CharCounter(Valor);
            if (GridValidator != null)
            {
                // Without a GridValidator the callback stays at its default and no row-level
                // validation is wired.
                OnBlurValidation = GridValidator.OnRowValidation;
            }
        }

        /// <summary>
        /// Handles the Syncfusion ChangedEventArgs and repeats the steps of ChangingValue.
        /// </summary>
        private void ChangedValue(ChangedEventArgs valor)
        {
            CharCount = valor.Value.Length.ToString();

            Celda.EditedValue = valor.Value;

            Valor = valor.Value;

            if (Celda.EditedValue != Celda.Value)
            {
                // This component only ever sets Dirty to true, so retyping the original text
                // leaves the cell dirty.
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }

            if (RowColumn.Required) // Celda Validation 
            {
                ValidaCelda();

            }
        }
        /// <summary>
        /// Handles the raw ChangeEventArgs, whose Value is converted with ToString before use.
        /// </summary>
        private void ChangingValue(ChangeEventArgs e)
        {
            CharCounter(e.Value.ToString()); 
            
            Celda.EditedValue = e.Value.ToString();

            Valor = e.Value.ToString();

            if (Celda.EditedValue != Celda.Value)
            {
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }

            if (RowColumn.Required) // Celda Validation 
            {
                ValidaCelda();

            }
        }
         
        private void CharCounter( string valor )
        {
            CharCount = valor.Length.ToString(); 
        }
         
        private void OnBlur()
        {
            ValidaCelda();
        }

        private void ValidaCelda()
        {
            // Trimming makes whitespace-only input count as empty and measures length limits
            // without edge spaces, e.g. "  ab " has length 2.
            var value = Celda.EditedValue != null ? Celda.EditedValue.ToString().Trim() : "";
            if (value == "" && RowColumn.Required == true)
            {
                Celda.Valid = false;
                Celda.ValidationMessage = $"{Localizer["Required Field"]}";

            }
            else
            {
                Celda.Valid = true;
                 
            }

            if (!string.IsNullOrEmpty(RowColumn.MaxLength)) // Maximum Length Validation
            {
                if (int.TryParse(RowColumn.MaxLength, out int maxLength))
                {
                    if (value.Length > maxLength)
                    {
                        Celda.Valid = false;
                        Celda.ValidationMessage = $"{Localizer[$"This field cannot be longer than {maxLength} characters."]}";

                    }
                }
            }
            if (!string.IsNullOrEmpty(RowColumn.MinValue)) // Minimum Length Validation
            {
                if (int.TryParse(RowColumn.MinValue, out int minLength))
                {
                    // An empty optional cell is exempt: with MinValue "5", "" passes unless the
                    // column is required, while "abc" fails.
                    if (value.Length < minLength && (value != "" || RowColumn.Required))
                    {
                        Celda.Valid = false;
                        Celda.ValidationMessage = $"{Localizer[$"This field must be contain at least {minLength} characters."]}";
                    }
                }
            }

            // The e-error class styles the input; a valid result also clears any earlier message.
            if (!Celda.Valid) // Errors
            {
                csValidation = "e-error";
            }
            else
            {
                csValidation = "";
                Celda.ValidationMessage = null;
            }
            // On a required column a change invokes OnBlurValidation twice, once in the change
            // handler and once here.
            OnBlurValidation.InvokeAsync(Celda);
            StateHasChanged();
        }
    }
}
