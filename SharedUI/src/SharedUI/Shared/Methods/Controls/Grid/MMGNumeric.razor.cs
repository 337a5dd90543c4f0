/*
 * Renders a numeric grid-cell editor around a Syncfusion numeric textbox, choosing an int, double,
 * money or percentage variant by Tipo, and keeps the bound CeldValue in step with what the user
 * types. OnInitialized must run before rendering: it resolves the decimal digits, builds the
 * display formats and HTML attributes, and loads the starting value from the cell's edited or
 * original value. Value changes write back into Celda.EditedValue, mark the cell dirty when
 * IsValueChanged reports a change, and forward the cell to the grid validator callback. Blur, and
 * changes on required columns, run the min/max check in ValidaCelda, which sets Celda.Valid and
 * its message and re-renders.
 */
using System;
using System.Collections.Generic;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using Syncfusion.Blazor.Inputs;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    public class MMGNumeric : ComponentBase
    {
        #region ParameterInyection
        [Parameter]
        public bool ReadOnly { get; set; } = false;

        #endregion

        #region Attributes
        string? csValidation = "";
        /// <summary>
        /// Set during initialization to record whether the caller supplied DecimalDigits; the debug
        /// badge uses it to choose between the parameter and the system setting.
        /// </summary>
        public bool _existDecimalDigits { get; set; } = false;
        private bool fromRecover = false;
        #endregion

        #region Variables
        /// <summary>
        /// HTML attributes shared by every textbox variant: aria-labelledby from DescribedBy and a
        /// fixed 40px height, built once in OnInitialized and passed as HtmlAttributes.
        /// </summary>
        private Dictionary<string, object> Atributos;
        /// <summary>
        /// Format strings derived in OnInitialized from the resolved DecimalDigits; each goes to
        /// the matching decimal textbox variant.
        /// </summary>
        private string PercentageFormat;
        private string MoneyFormat;
        private string DoubleFormat;
        /// <summary>
        /// Markup injected as the textbox ChildContent so the inner Syncfusion input is also 40px
        /// high, matching the height in Atributos.
        /// </summary>
        private const string NumericStyle = "<style>\r\n                        .e-numeric.e-style .e-control.e-numerictextbox {\r\n                            height: 40px;\r\n                        }\r\n                    </style>";
        #endregion

        #region InjectedParameters
        [Inject]
        private MMAppState State { get; set; }
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;
        #endregion

        #region ComponentParameters
        [Parameter]
        public int? Valor { get; set; }
        [Parameter]
        public double? ValorD { get; set; }
        [Parameter]
        public CeldValue? Celda { get; set; }
        [Parameter]
        public string Tipo { get; set; }
        [Parameter]
        public string ControlId { get; set; }
        [Parameter]
        public string DecimalDigits { get; set; }
        [Parameter]
        public string DescribedBy { get; set; }
        [Parameter]
        public SharedUI.Shared.Methods.Controls.Common.MGridValidator GridValidator { get; set; }
        [Parameter]
        public bool IsRecovered { get; set; }
        /// <summary>
        /// Not a parameter: copied from GridValidator.OnRowValidation during initialization.
        /// Without a validator it stays default, and invoking a default EventCallback does nothing,
        /// so the calls below need no null check.
        /// </summary>
        private EventCallback<CeldValue> OnBlurValidation { get; set; }
        [Parameter]
        public MetisColumn RowColumn { get; set; }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a type nothing is rendered, not even the wrapper span.
            if (Tipo == null)
            {
                return;
            }
            builder.OpenElement(0, "span");
            // The wrapper class and the textbox CssClass both come from
            // Celda.GetValidationStyle(), so a validation result shows after the re-render that
            // ValidaCelda requests.
            builder.AddAttribute(1, "class", "mm-form-floating " + Celda.GetValidationStyle());
            // An unknown Tipo leaves an empty wrapper span.
            switch (Tipo)
            {
                case "int":
                    // Only the int variant binds to Valor and the int overload of ChangedValue;
                    // the decimal variants bind ValorD through AddDecimalTextBox.
                    builder.OpenComponent<SfNumericTextBox<int?>>(2);
                    builder.AddAttribute(3, "ID", ControlId);
                    builder.AddAttribute(4, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(OnBlur)));
                    builder.AddAttribute(5, "HtmlAttributes", Atributos);
                    builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int?>(this, new Action<int?>(ChangedValue)));
                    builder.AddAttribute(7, "Readonly", ReadOnly);
                    builder.AddAttribute(8, "Value", Valor);
                    builder.AddAttribute(9, "ShowSpinButton", false);
                    builder.AddAttribute(10, "CssClass", "e-style " + Celda.GetValidationStyle());
                    builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, NumericStyle)));
                    builder.CloseComponent();
                    break;
                case "double":
                    // Each case uses its own outer sequence numbers, so the diff keeps the double,
                    // money and percentage variants apart; the helpers open regions so their inner
                    // numbering can restart at zero.
                    AddDecimalDigitsBadge(builder, 20);
                    AddDecimalTextBox(builder, 21, DoubleFormat, false);
                    break;
                case "money":
                    AddDecimalDigitsBadge(builder, 30);
                    AddDecimalTextBox(builder, 31, MoneyFormat, false);
                    break;
                case "percentage":
                    // Percentage gets no debug badge, and the helper limits it to 0..100.
                    AddDecimalTextBox(builder, 40, PercentageFormat, true);
                    break;
                default:
                    break;
            }
            builder.CloseElement();
        }

        private void AddDecimalDigitsBadge(RenderTreeBuilder builder, int sequence)
        {
            // Outside debug mode the badge adds nothing to the tree.
            if (!State.IsDebugMode)
            {
                return;
            }
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "badge text-bg-secondary");
            builder.AddAttribute(2, "style", "display: revert;");
            builder.AddMarkupContent(3, "\r\n                        DecimalDigits: ");
            // Shows the resolved parameter when one was given; otherwise the raw system setting,
            // which differs from the fallback of 2 used for formatting when that setting is zero
            // or less.
            builder.AddContent(4, _existDecimalDigits ? (object)DecimalDigits : State.SystemInfo.DecimalDigits);
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br>");
            builder.CloseRegion();
        }

        private void AddDecimalTextBox(RenderTreeBuilder builder, int sequence, string format, bool isPercentage)
        {
            // The region scopes sequence numbers 0..12 to this call, letting the three decimal
            // cases share one helper.
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfNumericTextBox<double?>>(0);
            builder.AddAttribute(1, "ID", ControlId);
            builder.AddAttribute(2, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, new Action(OnBlur)));
            builder.AddAttribute(3, "HtmlAttributes", Atributos);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<double?>(this, new Action<double?>(ChangedValue)));
            builder.AddAttribute(5, "Readonly", ReadOnly);
            builder.AddAttribute(6, "Format", format);
            builder.AddAttribute(7, "Value", ValorD);
            builder.AddAttribute(8, "ShowSpinButton", false);
            // The 0..100 range applies to the displayed percentage, e.g. 25 for an original cell
            // value of 0.25.
            if (isPercentage)
            {
                builder.AddAttribute(9, "Max", (double?)100);
                builder.AddAttribute(10, "Min", (double?)0);
            }
            builder.AddAttribute(11, "CssClass", "e-style " + Celda.GetValidationStyle());
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, NumericStyle)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            Atributos = new Dictionary<string, object>();
            Atributos.Add("aria-labelledby", DescribedBy);
            Atributos.Add("style", "height: 40px; ");
            var DecimalDigitsSystem = State.SystemInfo.DecimalDigits;
            // Missing or non-numeric text falls back to the system setting when it is positive,
            // else "2"; e.g. system 0 and parameter "abc" gives "2". A numeric parameter is kept
            // as given.
            if (DecimalDigits == null)
            {
                DecimalDigits = DecimalDigitsSystem > 0 ? DecimalDigitsSystem.ToString() : "2";
                _existDecimalDigits = false;
            }
            else {
                _existDecimalDigits = true;
                int result;
                if (!int.TryParse(DecimalDigits, out result)) {
                    DecimalDigits = DecimalDigitsSystem > 0 ? DecimalDigitsSystem.ToString() : "2";
                }
            }
            // With DecimalDigits "3" this yields ".### '%'", "c3" and "n3".
            PercentageFormat = PercentageDecimalFormat(Convert.ToInt32(DecimalDigits));
            MoneyFormat = $"c{DecimalDigits}";
            DoubleFormat = $"n{DecimalDigits}";
            switch (Tipo)
            {
                case "int":
                    // A dirty cell was already edited, so its EditedValue is restored instead of
                    // the original Value. Convert turns a null value into 0.
                    if (Celda.Dirty)
                    {
                        fromRecover = true;
                        Valor = Convert.ToInt32(Celda.EditedValue);
                    }
                    else
                    {
                        Valor = Convert.ToInt32(Celda.Value);
                    }
                    // EditedValue is overwritten with the converted number the textbox displays,
                    // e.g. a null original becomes 0.
                    Celda.EditedValue = Valor;
                    break;
                case "double":
                case "money":
                    if (Celda.Dirty)
                    {
                        fromRecover = true;
                        ValorD = Convert.ToDouble(Celda.EditedValue);
                    }
                    else
                    {
                        ValorD = Convert.ToDouble(Celda.Value);
                    }
                    Celda.EditedValue = ValorD;
                    break;
                case "percentage":
                    // Percentages are shown as 0..100. A clean cell is always scaled, e.g. 0.25
                    // becomes 25; a dirty cell scales only values of 1 or less, so 0.4 becomes 40
                    // while 40 stays 40.
                    if (Celda.Dirty)
                    {
                        fromRecover = true;
                        // Uses EditedValue when it is not the same object as Value, otherwise
                        // Value.
                        if (Celda.EditedValue != Celda.Value)
                        {
                            if (Convert.ToDouble(Celda.EditedValue) <= 1)
                            {
                                ValorD = Convert.ToDouble(Celda.EditedValue) * 100;
                            }
                            else
                            {
                                ValorD = Convert.ToDouble(Celda.EditedValue);
                            }
                        }
                        else
                        {
                            if (Convert.ToDouble(Celda.Value) <= 1)
                            {
                                ValorD = Convert.ToDouble(Celda.Value) * 100;
                            }
                            else
                            {
                                ValorD = Convert.ToDouble(Celda.Value);
                            }

                        }
                    }
                    else
                    {
                        ValorD = Convert.ToDouble(Celda.Value) * 100;
                    }

                    Celda.EditedValue = ValorD;
                    break;
                default:
                    break;
            }
            if (GridValidator != null)
            {
                OnBlurValidation = GridValidator.OnRowValidation;
            }
        }

        /// <summary>
        /// Builds a custom format with one optional digit per decimal place after the point and a
        /// quoted percent sign as literal text: 2 gives ".## '%'", while 0 or less gives "### '%'".
        /// </summary>
        private string PercentageDecimalFormat(int decimals)
        {
            var stringRegex = "###";
            if (decimals > 0)
            {
                stringRegex = ".";
                for (int i = 1; i <= decimals; i++)
                {
                    stringRegex += "#";
                }
            }
            stringRegex += " '%'";
            return stringRegex;
        }

        /// <summary>
        /// Stores the new value on both the component and the cell, then marks the cell dirty and
        /// notifies the validator only when IsValueChanged&lt;int&gt; reports a change. The
        /// callback is not awaited.
        /// </summary>
        private void ChangedValue(int? valor)
        {
            Valor = valor;
            Celda.EditedValue = valor;
            if (Celda.IsValueChanged<int>())
            {
                Celda.Dirty= true;
                OnBlurValidation.InvokeAsync(Celda);
            }
            // Required columns are range-checked on every change, not only on blur; ValidaCelda
            // notifies the validator again, so a changed required cell triggers the callback
            // twice.
            if (RowColumn.Required)
            {
                ValidaCelda();
            }
        }

        /// <summary>
        /// Same flow as the int overload, but the stored value depends on Tipo.
        /// </summary>
        private void ChangedValue(double? valor)
        {
            ValorD = valor;
            switch (Tipo)
            {
                case "double":
                case "money":
                    Celda.EditedValue = valor;
                    break;
                case "percentage":
                    // Percentage input is multiplied by 100 before it is stored, e.g. typing 0.5
                    // stores 50; a null input stays null.
                    Celda.EditedValue = valor * 100;
                    break;
                default:
                    Celda.EditedValue = valor;
                    break;
            } 
           
            if (Celda.IsValueChanged<double>())
            {
                Celda.Dirty = true;
                OnBlurValidation.InvokeAsync(Celda);
            }
            if (RowColumn.Required)
            {
                ValidaCelda();
            }
        }

        /// <summary>
        /// Every blur validates, whether or not the column is required.
        /// </summary>
        private void OnBlur()
        { 
            ValidaCelda();
        }

        private void ValidaCelda()
        {
            var valor    = Convert.ToDouble(Celda.EditedValue);
            var Min = string.IsNullOrEmpty(RowColumn.MinValue) ? 0 : Convert.ToDouble(RowColumn.MinValue);
            var Max = string.IsNullOrEmpty(RowColumn.MaxValue) ? 0 : Convert.ToDouble(RowColumn.MaxValue);
            // A null EditedValue converts to an empty string and is therefore invalid; in that
            // case the existing ValidationMessage is left unchanged.
            if (Convert.ToString(Celda.EditedValue).Trim() == "") Celda.Valid = false;
            
            else
            {
                Celda.Valid = true;
                if (RowColumn.MinValue != null && RowColumn.MinValue != "")
                {
                    // The minimum message is set even when the value passes; the valid branch
                    // below clears it. With MinValue "10" and MaxValue "50", 60 passes the
                    // minimum, fails the maximum and ends with the Max message.
                    Celda.Valid = valor < Min ? false : true;
                    Celda.ValidationMessage = $"{Localizer["Min Value is"]} {RowColumn.MinValue}";
                }
                // The maximum is checked only when the minimum passed, so at most one message
                // survives.
                if (Celda.Valid && RowColumn.MaxValue != null && RowColumn.MaxValue != "")
                {
                    Celda.Valid = valor > Max ? false : true;
                    Celda.ValidationMessage = $"{Localizer["Max Value is"]} {RowColumn.MaxValue}";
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
            // The validator hears about every outcome, and StateHasChanged re-renders so the
            // wrapper and textbox pick up the new validation style.
            OnBlurValidation.InvokeAsync(Celda);
            StateHasChanged();
        }

        private decimal DoubleToDecimalRound(double? valor) {
            decimal result= Convert.ToDecimal(valor);
            decimal rounded = Math.Round(result,1);

            return rounded;
        }
    }
}
