/*
 * Renders a filterable Syncfusion drop-down list over a catalog of CatItem to edit one grid cell
 * held in Celda. OnInitialized runs first: it reads the cell's edited value (when Dirty) or stored
 * value into the typed field that matches ContentType, writes it back as EditedValue, and builds
 * the HTML attributes and the first tooltip. BuildRenderTree then binds that same typed field
 * through BuildDropDown. Every change event passes through OnChangeTyped to the string OnChange,
 * which updates Celda, runs ValidaCelda for required columns and notifies the grid validator's
 * callback. Celda is changed in place and is shared with the grid, and Atributos is shared between
 * rendering and SetTooltip.
 */
using System.Linq.Expressions;
using Metis.Domain;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using Syncfusion.Blazor.DropDowns;

namespace SharedUI.Shared.Methods.Controls.Grid;

public class MMGDropDown : ComponentBase
{

    /// <summary>
    /// Created once in OnInitialized. The same dictionary instance is passed as HtmlAttributes on
    /// every render, so SetTooltip changes the rendered title by editing it in place.
    /// </summary>
    private Dictionary<string, object>? Atributos;

    /// <summary>
    /// Lista de valores para el componente
    /// </summary>
    [Parameter]
    public List<CatItem> Catalogo { get; set; }

    /// <summary>
    /// Tipo de dato del control de texto
    /// </summary>
    [Parameter]
    public DataType? ContentType { get; set; }

    /// <summary>
    /// Mascara texto
    /// </summary>
    [Parameter]
    public string? PlaceHolder { get; set; }

    /// <summary>
    /// Rendered inverted, as the list's Enabled attribute.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; } = false;



    /// <summary>
    /// One backing field for each value type; only the field chosen by ContentType is bound. ValorS
    /// also drives the lookup for the first tooltip in OnInitialized.
    /// </summary>
    private string ValorS { get; set; }

    private int? ValorI { get; set; }

    private double? ValorD { get; set; }

    private bool? ValorB { get; set; }

    private DateTime? ValorDT { get; set; }
    [Inject]
    IStringLocalizer<Resources>? Localizer { get; set; } = null;



    //---------------------------> Parametros edición de columnas
    /// <summary>
    /// Metadato de valor del control textbox
    /// </summary>
    [Parameter]
    public CeldValue Celda { get; set; }
    /// <summary>
    /// Set to "e-error" when the last ValidaCelda run failed and to "" when it passed.
    /// </summary>
    private string csValidation = "";

    /// <summary>
    /// Id del control
    /// </summary>
    [Parameter]
    public string? ControlId { set; get; }
    /// <summary>
    /// Descripción del control
    /// </summary>
    [Parameter]
    public string? DescribedBy { set; get; }

    //---------------------------> Parámetros consulta de columnas

    /// <summary>
    /// Identifica la fila no actualiza datos
    /// </summary>
    [Parameter]
    public bool IsRecovered { set; get; }


    [Parameter]
    public SharedUI.Shared.Methods.Controls.Common.MGridValidator? GridValidator { set; get; }

    /// <summary>
    /// Copied from GridValidator.OnRowValidation in OnInitialized. Without a validator it keeps its
    /// default value, and InvokeAsync on a default EventCallback completes without calling
    /// anything.
    /// </summary>
    private EventCallback<CeldValue> OnBlurValidation { get; set; }

    [Parameter]
    public BrabeniaColumn RowColumn { set; get; }

    /// <summary>
    /// When ContentType is null, no list is rendered and only the style block is emitted. Sequence
    /// numbers are fixed literals, so each branch must keep the same frame layout.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ContentType.HasValue)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", Celda?.GetValidationStyle());

            switch (ContentType)
            {
                case DataType.Entero:
                    // TValue becomes int? here, so the list, its events and ValueChanged are all
                    // typed on the nullable type.
                    BuildDropDown(builder, ValorI, valor => ValorI = valor, () => ValorI, false);
                    break;

                case DataType.NumeroDecimal:
                case DataType.NumeroDoble:
                case DataType.Dinero:
                    BuildDropDown(builder, ValorD, valor => ValorD = valor, () => ValorD, false);
                    break;

                case DataType.DropDownList:
                case DataType.MultiSelect:
                    BuildDropDown(builder, ValorS, valor => ValorS = valor, () => ValorS, false);
                    break;

                case DataType.Boolean:
                    BuildDropDown(builder, ValorB, valor => ValorB = valor, () => ValorB, false);
                    break;

                case DataType.DatePicker:
                    BuildDropDown(builder, ValorDT, valor => ValorDT = valor, () => ValorDT, false);
                    break;

                default:
                    // Unlisted types bind as strings and are the only ones to get the item
                    // template, which adds a hover title to each option.
                    BuildDropDown(builder, ValorS, valor => ValorS = valor, () => ValorS, true);
                    break;
            }

            builder.CloseElement();
        }

        // Forces the Syncfusion input to 40px, matching the inline height put in Atributos. It is
        // emitted even when no list is rendered.
        builder.AddMarkupContent(30, "<style>\r\n    .e-input {\r\n        height: 40px !important;\r\n    }\r\n</style>");
    }

    private void BuildDropDown<TValue>(RenderTreeBuilder builder, TValue valor, Action<TValue> asignaValor,
        Expression<Func<TValue>> expresionValor, bool conPlantilla)
    {
        builder.OpenComponent<SfDropDownList<TValue, CatItem>>(2);
        builder.AddAttribute(3, "AllowFiltering", true);
        builder.AddAttribute(4, "FilterType", FilterType.Contains);
        builder.AddAttribute(5, "HtmlAttributes", Atributos);
        builder.AddAttribute(6, "PopupHeight", "230px");
        builder.AddAttribute(7, "Placeholder", PlaceHolder);
        builder.AddAttribute(8, "DataSource", (IEnumerable<CatItem>)Catalogo);
        builder.AddAttribute(9, "Enabled", !ReadOnly);
        builder.AddAttribute(10, "CssClass", Celda?.GetValidationStyle());
        builder.AddAttribute(11, "Value", valor);
        builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<TValue>(this, asignaValor));
        builder.AddAttribute(13, "ValueExpression", expresionValor);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(contenido =>
        {
            // The change event is typed on TValue to match the list, and OnChangeTyped passes it
            // on to the string overload of OnChange.
            contenido.OpenComponent<DropDownListEvents<TValue, CatItem>>(15);
            contenido.AddAttribute(16, "ValueChange",
                EventCallback.Factory.Create<ChangeEventArgs<TValue, CatItem>>(this, new Action<ChangeEventArgs<TValue, CatItem>>(OnChangeTyped)));
            contenido.CloseComponent();

            contenido.OpenComponent<DropDownListFieldSettings>(17);
            // Maps the list's text and value onto CatItem.Text and CatItem.Value, so the selected
            // value is CatItem.Value. The first-tooltip lookup in OnInitialized matches on Key
            // instead.
            contenido.AddAttribute(18, "Text", "Text");
            contenido.AddAttribute(19, "Value", "Value");
            contenido.CloseComponent();

            if (conPlantilla)
            {
                contenido.OpenComponent<DropDownListTemplates<CatItem>>(20);
                // Each option renders as a div whose title repeats its text, so long entries can
                // be read on hover.
                contenido.AddAttribute(21, "ItemTemplate", (RenderFragment<CatItem>)(context => plantilla =>
                {
                    plantilla.OpenElement(22, "div");
                    plantilla.AddAttribute(23, "class", "name");
                    plantilla.AddAttribute(24, "title", context.Text);
                    plantilla.AddContent(25, context.Text);
                    plantilla.CloseElement();
                }));
                contenido.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        Atributos = new Dictionary<string, object>();
        // The label reference comes from DescribedBy, not ControlId.
        Atributos.Add("aria-labelledby", DescribedBy);
        Atributos.Add("style", "height:40px;");
       
        if (GridValidator != null)
        {
            OnBlurValidation = GridValidator.OnRowValidation;
        }
        // Loads EditedValue when the cell is already Dirty and Value otherwise, then writes the
        // result back to EditedValue so later comparisons and validation see the converted value.
        // For object arguments, Convert maps null to 0, false, DateTime.MinValue or "".
        switch (ContentType)
        {
            case DataType.Entero:
                if (Celda.Dirty)
                {
                    ValorI = Convert.ToInt32(Celda.EditedValue);
                }
                else
                {
                    ValorI = Convert.ToInt32(Celda.Value);
                }
                Celda.EditedValue = ValorI;

                break;

            case DataType.NumeroDecimal:
            case DataType.NumeroDoble:
            case DataType.Dinero:
                if (Celda.Dirty)
                {
                    ValorD = Convert.ToDouble(Celda.EditedValue);
                }
                else
                {
                    ValorD = Convert.ToDouble(Celda.Value);
                }
                Celda.EditedValue = ValorD;
                break;

            case DataType.Boolean:
                if (Celda.Dirty)
                {
                    ValorB = Convert.ToBoolean(Celda.EditedValue);
                }
                else
                {
                    ValorB = Convert.ToBoolean(Celda.Value);
                }
                Celda.EditedValue = ValorB;

                break;
            case DataType.DatePicker:
                if (Celda.Dirty)
                {
                    ValorDT = Convert.ToDateTime(Celda.EditedValue);
                }
                else
                {
                    ValorDT = Convert.ToDateTime(Celda.Value);
                }
                // Unlike the other cases, EditedValue is stored as a year-month-day string rather
                // than the typed value.
                Celda.EditedValue = Convert.ToDateTime(ValorDT).ToString("yyyy-MM-dd");

                break;

            // DropDownList and MultiSelect have no case here, so they also land in this string
            // branch. This branch is the only one that sets ValorS.
            default:
                if (Celda.Dirty)
                {
                    ValorS = Convert.ToString(Celda.EditedValue);
                }
                else
                {
                    ValorS = Convert.ToString(Celda.Value);
                }
                Celda.EditedValue = ValorS;

                break;
        }

        var texto = "";

        // A match is found only when a Key equals ValorS. For numeric, boolean and date types
        // ValorS stays unset, so a tooltip is set only if an item's Key is null.
        if (Catalogo != null)
        {
            var item = Catalogo.FirstOrDefault(ci => ci.Key == ValorS);
            if (item != null)
            {
                texto = item.Text ?? string.Empty;
                SetTooltip(texto);
            }
        }
    }

    /// <summary>
    /// Handles a selection. The cell is flagged dirty and the grid notified only when the edited
    /// value differs from the stored one. Required columns are validated against the chosen item's
    /// value, or as empty when the selection is cleared.
    /// </summary>
    private void OnChange(ChangeEventArgs<string, CatItem> item)
    {
        // A null value means the selection was cleared. EditedValue then becomes "", and a
        // required column is validated as empty.
        if (item.Value != null)
        {
            Celda.EditedValue = item.ItemData.Value;
            if (this.RowColumn.Required)
            {
                ValidaCelda(item.ItemData.Value);
            }
        }
        else
        {
            Celda.EditedValue = "";
            if (this.RowColumn.Required)
            {
                ValidaCelda("");
            }
        }
        
        // Dirty is only ever set to true here and never cleared. Choosing the original item again
        // after a change leaves the cell dirty.
        if (Celda.EditedValue != Celda.Value)
        {

            Celda.Dirty = true;

            OnBlurValidation.InvokeAsync(Celda);
           

        }
        // The tooltip changes only when the new item has text. Clearing the selection keeps the
        // previous title.
        if (item != null)
        {
            if (item.ItemData != null)
            {
                if (!string.IsNullOrEmpty(item.ItemData.Text))
                {
                    if (!string.IsNullOrEmpty(item.ItemData.Text))
                    {
                        SetTooltip(item.ItemData.Text);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts the typed value with ToString; for example, an int 5 becomes "5". A null value
    /// stays null, so the string overload treats it as a cleared selection.
    /// </summary>
    private void OnChangeTyped<TValue>(ChangeEventArgs<TValue, CatItem> item)
    {
        OnChange(new ChangeEventArgs<string, CatItem>
        {
            Value = item.Value?.ToString(),
            ItemData = item.ItemData
        });
    }

    /// <summary>
    /// Removing before adding keeps a single "title" key and avoids the exception that Add throws
    /// on a duplicate key. Empty text leaves the current title untouched.
    /// </summary>
    private void SetTooltip(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            if (Atributos != null)
            {
                if (Atributos.ContainsKey("title"))
                {
                    Atributos.Remove("title");
                }
                Atributos.Add("title", value ?? "");
            }
        }
    }

    /// <summary>
    /// The cell is marked Dirty and the grid notified only when IsValueChanged&lt;int&gt; reports a
    /// difference. Required validation runs whether or not the value changed.
    /// </summary>
    private void OnChange(ChangeEventArgs<int, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;

            if (Celda.IsValueChanged<int>())
            {
                Celda.Dirty = true;
               
                OnBlurValidation.InvokeAsync(Celda);
            }
        }

        if (this.RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }
    /// <summary>
    /// Follows the same steps as the int overload, comparing with IsValueChanged&lt;double&gt;.
    /// </summary>
    private void OnChange(ChangeEventArgs<double, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;

            if (Celda.IsValueChanged<double>())
            {
                Celda.Dirty = true;
                
                OnBlurValidation.InvokeAsync(Celda);
                
            }
        }

        if (this.RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }
    /// <summary>
    /// Follows the same steps as the int overload, comparing with IsValueChanged&lt;bool&gt;.
    /// </summary>
    private void OnChange(ChangeEventArgs<bool, CatItem> item)
    {
        if (item.ItemData != null)
        {
            Celda.EditedValue = item.ItemData.Value;


            if (Celda.IsValueChanged<bool>())
            {
                Celda.Dirty = true;
               
                OnBlurValidation.InvokeAsync(Celda);
              

            }
        }

        if (this.RowColumn.Required)
        {
            ValidaCelda(item.ItemData.Value);
        }
    }

    /// <summary>
    /// Required columns notify the grid through ValidaCelda, which calls the callback itself. Other
    /// columns notify the grid directly. The "as string" cast yields null when EditedValue is not a
    /// string.
    /// </summary>
    private void OnBlur()
    {
        if (this.RowColumn.Required)
        {
            
            ValidaCelda(Celda.EditedValue as string);
        }
        else
        {
            OnBlurValidation.InvokeAsync(Celda);
        }
    }

    /// <summary>
    /// Sets Celda.Valid and ValidationMessage according to ContentType by reading Celda.EditedValue
    /// directly. It then always notifies the grid and re-renders. EditedValue must not be null,
    /// because every branch calls ToString on it.
    /// </summary>
    private void ValidaCelda(string Valor)
    {

        switch (ContentType)
        {
            case DataType.Entero:
                // A limit is converted only when it is set; an unset limit becomes 0.
                // Conversion does not decide whether a limit applies; the null/empty tests below
                // do.
                var minValuei = RowColumn.MinValue != null && RowColumn.MinValue != "" ? Convert.ToInt32(RowColumn.MinValue) : 0;
                var maxValuei = RowColumn.MaxValue != null && RowColumn.MaxValue != "" ? Convert.ToInt32(RowColumn.MaxValue) : 0;

                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                }
                else
                {
                    var vi = Convert.ToInt32(Celda.EditedValue);
                    Celda.Valid = true;
                    if (RowColumn.MinValue != null && RowColumn.MinValue != "")
                    {
                        // With MinValue "5", a value of 3 sets Valid to false with the minimum
                        // message. A value of 7 passes, but the message is still written; it is
                        // cleared again further down when the cell is valid.
                        Celda.Valid = vi < minValuei ? false : true;
                        Celda.ValidationMessage =
                            $"{Localizer["Min Value is"]} {RowColumn.MinValue}";
                    }

                    // The maximum is tested only after the minimum passes. With MinValue "1" and
                    // MaxValue "10", a value of 12 passes the first test and fails here with the
                    // maximum message.
                    if (Celda.Valid)
                    {
                        if (RowColumn.MaxValue != null && RowColumn.MaxValue != "")
                        {
                            Celda.Valid = vi > maxValuei ? false : true;
                            Celda.ValidationMessage =
                                $"{Localizer["Max Value is"]} {RowColumn.MaxValue}";
                        }
                    }

                }
                break;

            case DataType.NumeroDecimal:
            case DataType.NumeroDoble:
            case DataType.Dinero:
                var minValued = RowColumn.MinValue != null && RowColumn.MinValue != "" ? Convert.ToDouble(RowColumn.MinValue) : 0;
                var maxValued = RowColumn.MaxValue != null && RowColumn.MaxValue != "" ? Convert.ToDouble(RowColumn.MaxValue) : 0;

                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                }
                else
                {
                    var vd = Convert.ToDouble(Celda.EditedValue);
                    Celda.Valid = true;
                    if (RowColumn.MinValue != null && RowColumn.MinValue != "")
                    {
                        Celda.Valid = vd < minValued ? false : true;
                        Celda.ValidationMessage =
                            $"{Localizer["Min Value is"]} {RowColumn.MinValue}";
                    }

                    if (Celda.Valid)
                    {
                        if (RowColumn.MaxValue != null && RowColumn.MaxValue != "")
                        {
                            Celda.Valid = vd > maxValued ? false : true;
                            Celda.ValidationMessage =
                                $"{Localizer["Max Value is"]} {RowColumn.MaxValue}";
                        }
                    }
                }
                break;

            case DataType.DropDownList:
            case DataType.MultiSelect:
                // Lists check only that something was chosen. Any non-empty value is valid.
                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage =
                          $"{Localizer["Required Field"]}";
                }
                else
                {
                    Celda.Valid = true;
                }
                break;
            case DataType.Boolean:
                if (Celda.EditedValue.ToString().Trim() == "")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage =
                      $"{Localizer["Required Field"]}";
                }
                else
                {
                    // Valid takes the chosen value itself, so selecting false marks the cell
                    // invalid without setting a message in this branch.
                    Celda.Valid = Convert.ToBoolean(Celda.EditedValue);
                }
                break;

            default:
                // "0" counts as empty here, so an item whose value is 0 is treated as no
                // selection.
                if (Celda.EditedValue.ToString().Trim() == "" ||
                    Celda.EditedValue.ToString().Trim() == "0")
                {
                    Celda.Valid = false;
                    Celda.ValidationMessage =
                         $"{Localizer["Required Field"]}";
                }
                else
                {
                    Celda.Valid = true;
                }
                break;

        }

        // A failed check leaves ValidationMessage in place. A passing check clears it, so a
        // message written during a passing min or max test does not persist.
        if (Celda.Valid == false)
        {
            csValidation = "";
            csValidation = csValidation + "e-error";
        }
        else
        {
            csValidation = "";
            Celda.ValidationMessage = null;
        }

        OnBlurValidation.InvokeAsync(Celda);
        // Re-renders so that the span and list classes from Celda.GetValidationStyle reflect the
        // new Valid state.
        StateHasChanged();
    }

}
