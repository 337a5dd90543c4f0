/*
 * Renders a grid cell's date editor as a Syncfusion date picker wrapped in a span whose class
 * comes from the cell's validation state. On initialization it loads the picker from the cell's
 * edited or stored value, falling back to the current time, and writes that value back into the
 * cell. Edits and blurs store the value in the cell, check it against the column's required flag
 * and min/max bounds, and report the cell through the grid validator's row-validation callback.
 * Once the picker is created, JavaScript receives a .NET reference and can call OpenCalendar to
 * open the popup.
 */
using AnyClone;
using Metis.Domain;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;
using Syncfusion.Blazor.Calendars;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;


namespace SharedUI.Shared.Methods.Controls.Grid;

public class MMGDate : ComponentBase
{
    string csValidation = "";
    /// <summary>
    /// Set by the reference capture in BuildRenderTree and used by OpenCalendar, so that method
    /// only works after the first render.
    /// </summary>
    private SfDatePicker<DateTime?> DatePicker;

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; } = null;


    [Parameter]
    public bool ReadOnly { get; set; } = false;

    /// <summary>
    /// Built once in OnInitialized, so later changes to ControlId or DescribedBy do not reach the
    /// rendered input.
    /// </summary>
    private Dictionary<string, object> Atributos;

    public DotNetObjectReference<MMGDate> RefControl;

  


    [Inject]
    private IJSRuntime JS { get; set; }

    [Parameter]
    public string PlaceHolder { get; set; }
    [Parameter]
    public DateTime? Valor { get; set; }
    [Parameter]
    public CeldValue Celda { get; set; }
    [Parameter]
    public string ControlId { get; set; }
    [Parameter]
    public string DescribedBy { get; set; }
    [Parameter]
    public BrabeniaColumn RowColumn { get; set; }
    [Parameter]
    public MGridValidator GridValidator { get; set; }
    [Parameter]
    public bool IsRecovered { get; set; }
    /// <summary>
    /// Stays a default callback when no GridValidator is given, and InvokeAsync on a default
    /// EventCallback does nothing, so the calls below need no null check.
    /// </summary>
    EventCallback<CeldValue> OnBlurValidation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", Celda.GetValidationStyle());
        builder.OpenComponent<SfDatePicker<DateTime?>>(2);
        builder.AddAttribute(3, "Value", Valor);
        builder.AddAttribute(4, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, ChangedValue));
        builder.AddAttribute(6, "HtmlAttributes", Atributos);
        builder.AddAttribute(7, "Enabled", !ReadOnly);
        // Bounds are parsed on every render, and the fallbacks in GetDateValue keep the picker
        // usable when the column strings are blank or unparseable.
        builder.AddAttribute(8, "Max", GetDateValue("max", RowColumn.MaxValue));
        builder.AddAttribute(9, "Min", GetDateValue("min", RowColumn.MinValue));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(11, "<style>\r\n            input {\r\n                height: 40px;\r\n            }\r\n        </style>\r\n        ");
            content.OpenComponent<DatePickerEvents<DateTime?>>(12);
            content.AddAttribute(13, "Created", EventCallback.Factory.Create<object>(this, CreatedHandler));
            content.CloseComponent();
        }));
        // The capture lets OpenCalendar reach the picker when JavaScript calls it.
        builder.AddComponentReferenceCapture(14, picker => DatePicker = (SfDatePicker<DateTime?>)picker);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Atributos = new Dictionary<string, object>() {
            {"aria-labelledby",DescribedBy},
            {"id", ControlId},
            {"style","height: 40px;"}
        };


        try
        {
            // A dirty cell resumes its pending edit, while a clean cell starts from its stored
            // value, and a null or empty value becomes the current time. If conversion throws,
            // Valor keeps the value passed as a parameter.
            if (Celda.Dirty)
                Valor = Convert.ToDateTime((Celda.EditedValue ?? "") == "" ? DateTime.Now : Celda.EditedValue);
             else 
                Valor = Convert.ToDateTime((Celda.Value ?? "") == "" ? DateTime.Now : Celda.Value);             
        }
        catch (Exception e)
        {

            Console.WriteLine(e.Message);
        }


        // Written back even for a clean cell, so a blank cell now holds the current time as its
        // edited value.
        Celda.EditedValue = Valor;

        if (GridValidator != null)
        {
            OnBlurValidation = GridValidator.OnRowValidation;

        }
    }

    private void ChangedValue(DateTime? valor)
    {
        Valor = valor;
        Celda.EditedValue = valor;

        // The cell is only marked dirty and reported when the value really differs. Validation
        // still runs for required columns, so clearing a required date is flagged at once instead
        // of waiting for blur.
        if (Celda.IsValueChanged<DateTime>())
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
    /// An empty or unparseable max becomes now plus 50 years, and an unparseable min becomes
    /// 1900-01-01. Any other type returns default(DateTime).
    /// </summary>
    private DateTime GetDateValue(string type,string date)
    {

        DateTime fecha=new DateTime();

        switch (type)
        {
            case "max":
                try
                {
                    fecha = string.IsNullOrEmpty(date) ? DateTime.Now.AddYears(50) : Convert.ToDateTime(date);

                }
                catch {

                    fecha = DateTime.Now.AddYears(50);

                }


                break;
            case "min":

                try
                {
                    fecha = Convert.ToDateTime(date);

                }
                catch {

                    fecha = Convert.ToDateTime("1900-01-01");

                }

                break;
            default:
                break;
        }

        return fecha;
    }


    private void OnBlur()
    {
        ValidaCelda();
    }

    private void ValidaCelda()
    {
        // These conversions run before the null checks below; a null or empty bound becomes
        // DateTime.MinValue and is then ignored by those checks.
        var MinValue = string.IsNullOrEmpty(RowColumn.MinValue) ? DateTime.MinValue : Convert.ToDateTime(RowColumn.MinValue);
        var MaxValue = string.IsNullOrEmpty(RowColumn.MaxValue) ? DateTime.MinValue : Convert.ToDateTime(RowColumn.MaxValue);
        var valor = Valor;


        // EditedValue is set from Valor in ChangedValue and OnInitialized, so a cleared picker
        // fails here before any bound comparison.
        if ((Celda.EditedValue?.ToString() ?? "").Trim() == "")
        {
            Celda.Valid = false;
            Celda.ValidationMessage = $"{Localizer["Required Field"]}";
        }
        else
        {
            Celda.Valid = true;

            if (RowColumn.MinValue != null && RowColumn.MinValue != "")
            {

                // The message is set even when the value is valid. It is cleared further down in
                // that case.
                Celda.Valid = valor < MinValue ? false : true;
                Celda.ValidationMessage = $"{Localizer["Min Value is"]} {RowColumn.MinValue}";
            }

            // Checked only when the min test passed, so a min failure keeps its own message.
            // Example: with MinValue "2020-01-01" and Valor 2019-05-01 the cell becomes invalid
            // with "Min Value is 2020-01-01" and the max test is skipped.
            if (Celda.Valid && RowColumn.MaxValue != null && RowColumn.MaxValue != "")
            {


                Celda.Valid = valor > MaxValue ? false : true;
                Celda.ValidationMessage = $"{Localizer["Max Value is"]} {RowColumn.MaxValue}";
            }
        }



        if (Celda.Valid == false)
        {
            csValidation = "e-error";
        }
        else
        {
            csValidation = "";
            Celda.ValidationMessage = null;
        }



        // The cell is reported on every validation, valid or not, so the grid can refresh
        // row-level state.
        OnBlurValidation.InvokeAsync(Celda);

        StateHasChanged();
    }


    public async Task CreatedHandler(object args)
    {
        // The reference lets the script helper call the JSInvokable OpenCalendar for this control,
        // identified by ControlId.
        RefControl = DotNetObjectReference.Create(this);

        await JS.BuildGridDatePickerAccessibility(RefControl, ControlId);

    }


    [JSInvokable("OpenCalendar")]
    public async Task OpenCalendar()
    {
        // The popup is opened first and focus is moved afterwards, so keyboard users land on the
        // opened calendar.
        await DatePicker.ShowPopupAsync(null);
        await DatePicker.FocusAsync();
    }
}
