/*
 * Drives a dropdown bound to a SelectControl: it mirrors the catalog values in Elements and keeps
 * the selected item's value and text in ValueString, ReadOnlyValue and the local ReadonlyValue.
 * Values arrive from the base class's change notifications, from user change events, from a search
 * box with a minimum token length, and from JavaScript through SetVal, ListCount and
 * SelectListItem. These JavaScript entry points are registered after the first render. GetItems
 * rebuilds the selection after each load, and a "change" event is triggered on the client element
 * so scripts see the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.Toast.Services;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using Metis.WebUI.Shared.Common;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMSelectControl : MMBaseControl
    {
        /// <summary>
        /// Minimum trimmed length of the search token; shorter tokens disable the search button and
        /// show a validation message.
        /// </summary>
        private int _minChar = 3;
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }
        
        public SelectControl Control { get; set; }
        /// <summary>
        /// After GetItems this is the same list instance as catalog.values, so selection changes
        /// made here also change the catalog.
        /// </summary>
        List<Values> Elements = new List<Values>();
        [Inject] private IToastService toastService { get; set; } = default;
        /// <summary>
        /// Checked by Search; while false, clicks and Enter presses do nothing.
        /// </summary>
        bool _buttonSearchEnable = true;
        /// <summary>
        /// ListKind value for which ErrorControlValue shows a warning toast.
        /// </summary>
        const string ListKindFind = "find";

        private string ReadonlyValue = "";
        

        private string CurrentValue = "";
        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            // Cleared first so GetItems only sets ValueString when some item is actually selected.
            BControl.ValueString = "";
            Control = (SelectControl)BControl;

            await GetItems();

            // A control that observes another control stays unloaded until a trigger value arrives
            // through LoadControlValueAsync.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }


        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            await GetItems();
            Control.Loaded = true;
            StateHasChanged();

            // Non-search loads always fire "change"; a search fires it only if the results hold a
            // selected item, such as the single result that GetItems auto-selects.
            bool hasSelected = Elements.Any(x => x.Selected);
            if (!isSearch | hasSelected)
            {
                await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", new object[] { "#" + Control.ClientId, "change" });
            }
        }

        protected override async Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            // When recovering data, an observer reloads so that GetItems applies RecoveredData; a
            // non-observer applies it directly through SetVal and clears the flag.
            if (!Control.IsRecoveringData)
            {
                await LoadControlValueAsync(e.Value);
            }
            else
            {
                if (MethodStorage.Model.IsObserverOfAnyControl(Control))
                {
                    await LoadControlValueAsync(e.Value);
                }
                else
                {
                    await SetVal(Control.RecoveredData);
                    Control.IsRecoveringData = false;
                }
            }
            StateHasChanged();
        }

        void UpdateButtonState(ChangeEventArgs e)
        {
            Control.SearchToken = e.Value.ToString() ?? "";

            // An empty box re-enables the button and clears the validation error.
            if (Control.SearchToken == "")
            {
                _buttonSearchEnable = true;
                Control.SetValidateControl(true, "");
                return;
            }

            //Si el token de busqueda es menor al minimo de caracteres deshabilita el boton
            if (Control.SearchToken?.Trim().Length < _minChar)
            {
                // For example "ab " trims to 2 characters, which is below 3, so the search is
                // blocked.
                _buttonSearchEnable = false;
                Control.SetValidateControl(false, $"Enter at least {_minChar} characters");
            }
            else
            {
                _buttonSearchEnable = true;
                Control.SetValidateControl(true, "");
            }
        }

        Task GetItems()
        {
            // With no catalog or no values, every displayed value is reset to empty.
            if (Control.ControlValue == null || Control.ControlValue.catalog == null || Control.ControlValue.catalog.values == null || Control.ControlValue.catalog.values.Count == 0)
            {
                Elements?.Clear();
                Control.ValueString = string.Empty;
                Control.ReadOnlyValue= string.Empty;
                ReadonlyValue = string.Empty;
                return Task.CompletedTask;
            }
            //Solo un registro se selecciona por defecto
            if (Control.ControlValue.catalog.values.Count == 1)
            {
                // A lone value is selected by default, so a one-result search picks it.
                Control.ControlValue.catalog.values[0].Selected = true;
            }
            var values = Control.ControlValue?.catalog?.values;
            if (values != null)
            {
                Elements?.Clear();
                Elements = values;
                if (Control.IsRecoveringData)
                {
                    // RecoveredData is matched by exact string comparison; if nothing matches, the
                    // existing selection stays, and the flag is still cleared so recovery is not
                    // retried.
                    Values selectedItem = values.Find(c => c.Value == Control?.RecoveredData?.ToString());
                    if (selectedItem != null)
                    {
                        Values none = values.Find(c => c.Selected);
                        if (none != null)
                        {
                            none.Selected = false;
                        }
                        selectedItem.Selected = true;
                    }
                    Control.IsRecoveringData = false;
                }
                // The first selected item wins; if none is selected, ValueString keeps its earlier
                // value.
                Values itemSelected = Elements.Where(i => i.Selected).FirstOrDefault();
                if (itemSelected != null)
                {
                    Control.ValueString = itemSelected.Value;
                    Control.ReadOnlyValue = itemSelected.Text;
                    ReadonlyValue = itemSelected.Text;
                }
            }
            return Task.CompletedTask;
        }

        async Task OnChange(ChangeEventArgs e)
        {
            // During recovery the DOM event value does not overwrite ValueString.
            if (!Control.IsRecoveringData) Control.ValueString = e.Value?.ToString();

            // Missing catalog parts stop processing before any notification or auto-save.
            if (Control.ControlValue == null)
            {
                ErrorControlValue();
                return;
            }
            if (Control.ControlValue.catalog == null)
            {
                ErrorControlValue();
                return;
            }
            if (Control.ControlValue.catalog.values == null)
            {
                ErrorControlValue();
                return;
            }

            // The old selection is cleared first; the new item is found by exact Value match, and
            // if none matches, nothing stays selected.
            Values oldSelected = Control.ControlValue.catalog.values.Find(i => i.Selected);
            if (oldSelected != null)
            {
                oldSelected.Selected = false;
            }
            Values newSelected = Control.ControlValue.catalog.values.Find(i => i.Value.Equals(Control.ValueString));

            if (newSelected != null)
            {
                newSelected.Selected = true;
                Control.ReadOnlyValue = newSelected.Text;
            }

            ReadonlyValue = Control.ValueString;
            // Listeners are notified before the control is auto-saved.
            await Control.NotifyValueChanged();
            AutoSaveControl();
        }

        void ErrorControlValue()
        {
            // Warns only when ControlValue is missing or carries an ErrorMessage, and only for
            // find lists.
            if (Control.ControlValue == null || Control.ControlValue.ErrorMessage != null)
            {
                if (Control.ListKind.Equals(ListKindFind))
                {
                    toastService.ShowWarning(Localizer["It was not possible to obtain search results at this time, please wait a few seconds, and try again."]);
                }
            }
        }

        void Search()
        {
            if (!_buttonSearchEnable)
            {
                return;
            }

            // The trimmed token becomes the trigger value, with isSearch set to true.
            EnsureTokenStructure();
            LoadControlValueAsync(Control.SearchToken, true);
            AutoSaveControl();
        }

        void EnsureTokenStructure()
        {
            if (Control == null)
            {
                return;
            }
            // For example " Main St.. " becomes "Main St".
            Control.SearchToken = Control.SearchToken.Trim();
            //Remove trailing periods
            Control.SearchToken = Control.SearchToken.TrimEnd('.');
        }


        void OnClick()
        {
            Search();
        }

        public async Task Enter(KeyboardEventArgs e)
        {
            // Both the main and keypad Enter keys run the search.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                Search();
            }
        }


        public DotNetObjectReference<MMSelectControl> RefControl { get; set; }
       
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Registered under ClientId and prefix so scripts can call the JSInvokable methods
                // below.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, Control.ClientId, Control.GetPrefix());
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            // We must select the same value that is sent in the value, it must match
            // SearchToken contains a value only if it is a search list
            // SearchToken no es necesario normalizarlo porque solo lo recibimos y le indicamos al API que lo busque.

            string selectValue = value?.ToString();

            // Find lists receive values such as "searchtoken==x&&itemvalue==y&&itemtext==z"; the
            // keys must appear in lowercase, or the dictionary indexer throws.
            if (selectValue != null && selectValue.ToLower().Contains("searchtoken") && Control.IsFindList)
            {
                Dictionary<string, string> queryparameters = Parse(selectValue);

                Control.SearchToken = queryparameters["searchtoken"];
                value = queryparameters["itemvalue"];

                // Si el valor actual del control corresponde al recibido, no haga nada.
                if (value != null && value.ToString().Equals(Control.ValueString))
                {
                    // An unchanged value returns early, so no change event fires.
                    return;
                }
                // En este punto el valor del control es diferente al recibido.

                // Verificar si la opción ya existe y de ser así seleccionarla
                Values currentValue = Elements.Where(v => v.Value.ToLower().Equals(value.ToString().ToLower())).FirstOrDefault();

                // si la opción no existe la creo
                if (currentValue == null)
                {
                    // Adds the option from the item text so a value from an earlier search can be
                    // shown without reloading.
                    currentValue = new Values() { Value = value.ToString(), Text = queryparameters["itemtext"] };
                    Control.ControlValue.catalog.values.Add(currentValue);
                    // When Elements aliases the catalog list, the Add above already covers it, and
                    // adding again would duplicate the option.
                    if (!ReferenceEquals(Elements, Control.ControlValue.catalog.values))
                    {
                        Elements.Add(currentValue);
                    }
                }
            }

            // The match ignores case; if no item matches, the selection is untouched, but the
            // value still reaches base.SetVal.
            Values item = Elements.Where(v => v.Value.ToLower().Equals(value.ToString().ToLower())).FirstOrDefault();
            if (item != null)
            {
                //reset all
                foreach (var element in Elements)
                {
                    // Leaves exactly the matched value selected.
                    element.Selected = element.Value == item.Value ? true : false;
                }
            }


            await base.SetVal(value);

            // Modifica DOM o llama a funciones del JS
            await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", new object[] { "#" + Control.ClientId, "change" });
        }

        /// <summary>
        /// For example "searchtoken==main%20st&amp;&amp;itemvalue==12" yields {searchtoken: "main
        /// st", itemvalue: "12"}; a part without "==" maps to an empty string, and a repeated key
        /// makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, string> Parse(string queryString)
        {
            if (string.IsNullOrEmpty(queryString))
                throw new ArgumentException("Query string cannot be null or empty.", nameof(queryString));

            return queryString.Split( "&&" )
                .Select(part => part.Split( "==" ))
                .ToDictionary(
                    split => Uri.UnescapeDataString(split[0]),
                    split => split.Length > 1 ? Uri.UnescapeDataString(split[1]) : string.Empty
                );
        }

        /// <summary>
        /// Counts catalog.values, which is the same list as Elements once GetItems has run.
        /// </summary>
        [JSInvokable("ListCount")]
        public int ListCount()
            => Control.ControlValue.catalog.values.Count;


        [JSInvokable("SelectListItem")]
        public override async void SelectListItem(int index)
        {
            // ElementAt throws for an index out of range, so the null check only guards null
            // entries.
            var value = Elements.ElementAt(index);
            if (value != null)
            {
                foreach (var element in Elements)
                {
                    element.Selected = false;
                }
                value.Selected = true;
                Control.ValueString = value.Value;
                Control.ReadOnlyValue = value.Text;
                ReadonlyValue = value.Text;
            }

            // Listeners are notified even when the entry at the index is null.
            await Control.NotifyValueChanged();

            StateHasChanged();
        }
    }
}
