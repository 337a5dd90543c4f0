/*
 * Renders a floating-label search box with an optional clear button and a search button, and
 * passes the typed text to the parent through callbacks. It has two modes. In global mode, the
 * loading and button flags come from the SearchCriteria parameter, and the label shows a
 * minimum-length hint until enough non-blank characters are typed. In section mode, the Section
 * name picks which criteria object in the shared app state supplies the saved token and the flags.
 * The component subscribes to the app state's change event when it initializes and re-reads the
 * flags on each change until Dispose unsubscribes.
 */
using System.Globalization;
using Metis.WebUI.Shared.Common;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;

namespace SharedUI.Shared.Common;

public class MMSearchTexGroup : ComponentBase, IDisposable
{
    [Inject] private MMAppState State { get; set; }
    [Parameter] public EventCallback<NodesCriteriaDto> Filtering { get; set; }
    [Parameter] public EventCallback<string> OnClickFind { get; set; }
    [Parameter] public EventCallback<string> Clear { get; set; }
    /// <summary>
    /// Filled by the element reference capture in BuildRenderTree, so it holds no value until the
    /// input has been rendered once.
    /// </summary>
    private ElementReference? searchObj { get; set; }

    /// <summary>
    /// Although this is a parameter, the InputValue setter overwrites it on every assignment, so it
    /// ends up following the text.
    /// </summary>
    [Parameter] public bool clearVisible { get; set; } = false;
    [Parameter] public string Title { get; set; } = "Search for items";
    [Parameter] public bool IsSearchGlobal { get; set; } = false;

    /// <summary>
    /// Belongs to this component alone and is a separate object from State.NodesCriteria;
    /// ClearToken sets its NewFilter flag.
    /// </summary>
    private NodesCriteriaDto NodesCriteria { get; set; } = new NodesCriteriaDto();
    [Parameter] public NodesCriteriaDto SearchCriteria { get; set; } = null;
    [Parameter] public bool isLoading { get; set; } = false;
    [Parameter] public bool isButtonDisabled { get; set; } = false;
    [Parameter] public string Section { get; set; } = string.Empty;
    /// <summary>
    /// Label text in global mode: either Title or the localized minimum-characters hint.
    /// </summary>
    private string TextInfo = "";
    private string Selection = "";
    /// <summary>
    /// Minimum trimmed length that enables searching in global mode; NumberToWords turns it into a
    /// word that serves as a localization key.
    /// </summary>
    private readonly int _coMinCharSearch = 3;
    [Parameter] public bool SetFocus { get; set; } = false;
    private string inputValue = string.Empty;
    [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }=null;

    protected override async Task OnInitializedAsync()
    {
        // The list clears its loading flags after this group's parameters were set: each state
        // change reads them again. Dispose removes the handler.
        State.ChangeState += OnStateChanged;

        // Each section restores its own saved token. MyTask skips an empty string, while the other
        // sections accept it. Assigning through InputValue also updates clearVisible.
        if (Section == "MyTask" && !string.IsNullOrEmpty(State.TasksCriteria.SearchToken))
            InputValue = State.TasksCriteria.SearchToken;
        if (Section == "ExploreDatabase" && State.NodesCriteria.SearchToken is not null)
            InputValue = State.NodesCriteria.SearchToken;
        if (Section == "Dashboard" && State.DashboardCriteria.SearchToken is not null)
            InputValue = State.DashboardCriteria.SearchToken;
        if (Section == "MyItems" && State.ItemsCriteria.SearchToken is not null)
            InputValue = State.ItemsCriteria.SearchToken;
        // A restored non-empty token starts a search right away, so the parent's list matches the
        // text shown.
        if (!String.IsNullOrEmpty(InputValue) )
             OnClickFind.InvokeAsync(inputValue);
    }

    protected override void OnParametersSet()
    {
        // Global mode: the flags come from the parent-supplied criteria and not from the app
        // state.
        if (IsSearchGlobal)
        {
            isLoading = SearchCriteria.isLoadingSearch;
            isButtonDisabled = SearchCriteria.isSearchButtonDisabled;
            TextInfo = Title;
            // For example, "ab " trims to a length of 2, which is below 3, so the label shows the
            // hint instead of Title.
            if (string.IsNullOrEmpty(InputValue) || InputValue.Trim().Length < _coMinCharSearch)
            {
                // NumberToWords(3) gives "three", which is looked up as a resource key. The
                // localized word then fills the {0} slot of the CharactersForSearch format string.
                var value = Localizer[NumberToWords(_coMinCharSearch)];
                var info = Localizer["CharactersForSearch"];
                string text = String.Format(info, value);
                TextInfo =text;
            }
        }

        // These branches run after the global block, so a matching Section replaces the flags that
        // block set. Dashboard has no branch here, so its flags stay unchanged.
        if (Section == "MyTask")
        {
            isLoading = State.TasksCriteria.isLoadingSearch;
            isButtonDisabled = State.TasksCriteria.isSearchButtonDisabled;
        }
        else if (Section == "ExploreDatabase")
        {
            isLoading = State.NodesCriteria.isLoadingSearch;
            isButtonDisabled = State.NodesCriteria.isSearchButtonDisabled;
        }
        else if (Section == "MyItems")
        {
            isLoading = State.ItemsCriteria.isLoadingSearch;
            isButtonDisabled = State.ItemsCriteria.isSearchButtonDisabled;
        }
    }

    /// <summary>
    /// The change event comes from outside this component's own UI events, so StateHasChanged is
    /// needed to re-render after the flags are read again.
    /// </summary>
    private void OnStateChanged()
    {
        OnParametersSet();
        StateHasChanged();
    }

    public void Dispose()
    {
        State.ChangeState -= OnStateChanged;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Resetting the flag makes focusing happen once per true value. Because this runs after
        // render, searchObj has already been captured.
        if (SetFocus)
        {
            SetFocus = false;
            searchObj.Value.FocusAsync();
        }
    }

    /// <summary>
    /// Passes the trimmed text, so surrounding spaces never reach the parent. The null-conditional
    /// operator passes null when the text is null.
    /// </summary>
    private void Search()
    {
        OnClickFind.InvokeAsync(inputValue?.Trim());
    }

    /// <summary>
    /// In section mode, clearing reports an empty search at once and raises a state change so
    /// listeners re-read their flags. In global mode, it instead disables the button, restores the
    /// hint and raises Clear with an empty string.
    /// </summary>
    private void ClearToken()
    {
        InputValue = "";
        if (!IsSearchGlobal)
        {
            OnClickFind.InvokeAsync(inputValue);
            NodesCriteria.NewFilter = true;
            State.StateChanged();
        }
        else
        {
            isButtonDisabled = true;
            var value = Localizer[NumberToWords(_coMinCharSearch)];
            var info = Localizer["CharactersForSearch"];
            string text = String.Format(info, value);
            TextInfo = text;
            Clear.InvokeAsync(InputValue);
        }
    }
    
    [Parameter] 
    public string InputValue
    {
        get => inputValue;
        // Text made only of spaces, such as "  ", still counts as non-empty here and shows the
        // clear button.
        set
        {
            inputValue = value;
            if (inputValue == "")
            {
                clearVisible = false;
            }
            else
            {
                clearVisible = true;   
            }
        }
    }

    /// <summary>
    /// Bound to oninput only in global mode, so it runs on every keystroke. For example, "a b"
    /// trims to a length of 3, which enables the button and resets the label to Title.
    /// </summary>
    private void UpdateButtonState(ChangeEventArgs e)
    {
        InputValue = e.Value.ToString();
        
        isButtonDisabled = string.IsNullOrEmpty(InputValue) || InputValue.Trim().Length < _coMinCharSearch;
        
        if (!isButtonDisabled)
        {
            TextInfo= Title;
        }
        else
        {
            var value = Localizer[NumberToWords(_coMinCharSearch)];
            var info = Localizer["CharactersForSearch"];
            string text = String.Format(info, value);
            TextInfo = text;
        }
    }

    /// <summary>
    /// Spells an int in English words by recursing on the hundreds. For example, 42 gives
    /// "forty-two", 115 gives "one hundred and fifteen", and 1234 gives "twelve hundred and
    /// thirty-four" because 12 is spelled as a whole. A number with no remainder, such as 200, ends
    /// with a trailing space: "two hundred ".
    /// </summary>
    public static string NumberToWords(int number)
    {
        if (number == 0)
            return "zero";

        if (number < 0)
            return "minus " + NumberToWords(Math.Abs(number));

        string text = "";

        // Integer division leaves the hundreds count, and the modulo that follows keeps only the
        // last two digits for the rest of the spelling.
        if ((number / 100) > 0)
        {
            text += NumberToWords(number / 100) + " hundred ";
            number %= 100;
        }

        if (number > 0)
        {
            if (text != "")
                text += "and ";

            var unitsMap = new[] { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
            var tensMap = new[] { "zero", "ten", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

            if (number < 20)
                text += unitsMap[number];
            else
            {
                text += tensMap[number / 10];
                if ((number % 10) > 0)
                    text += "-" + unitsMap[number % 10];
            }
        }

        return text;
    }

    /// <summary>
    /// Enter follows the same rule as the button: it searches only while the button is enabled.
    /// </summary>
    public void HandleEnter(KeyboardEventArgs e)
    {
        if(e.Key == "Enter")
        {
            if (!isButtonDisabled)
            {
                Search();
            }
        }
    }

    /// <summary>
    /// Each call site keeps a fixed sequence number so the renderer can match elements between
    /// renders; the two modes use separate ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-auto ");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mm-input-group-search form-floating");

        if (IsSearchGlobal)
        {
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "id", "search-global-text");
            // In global mode, oninput recomputes the button state, while the onchange binder below
            // writes the value when the field loses focus.
            builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateButtonState));
            builder.AddAttribute(7, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEnter));
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "class", "form-control input-search");
            // The input is locked while a search is loading.
            builder.AddAttribute(10, "disabled", isLoading);
            builder.AddAttribute(11, "value", BindConverter.FormatValue(InputValue));
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => InputValue = value, InputValue));
            // Tells the renderer that the binder keeps the value attribute up to date, so typed
            // text is not overwritten on re-render.
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(13, reference => searchObj = reference);
            builder.CloseElement();

            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "class", "label-truncate");
            builder.AddAttribute(16, "for", "search-global-text");
            builder.AddAttribute(17, "title", TextInfo);
            builder.AddContent(18, TextInfo);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "input");
            builder.AddAttribute(20, "id", Section + "-search-text");
            builder.AddAttribute(21, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEnter));
            builder.AddAttribute(22, "type", "text");
            builder.AddAttribute(23, "class", "form-control input-search");
            builder.AddAttribute(24, "aria-label", Localizer[Title].Value);
            builder.AddAttribute(25, "value", BindConverter.FormatValue(InputValue));
            // In section mode, the binder writes InputValue on each keystroke but does not
            // recompute isButtonDisabled or TextInfo.
            builder.AddAttribute(26, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => InputValue = value, InputValue));
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(27, reference => searchObj = reference);
            builder.CloseElement();

            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "for", Section + "-search-text");
            builder.AddContent(30, Localizer[Title].Value);
            builder.CloseElement();
        }

        // Shown only while the text is non-empty, as set by the InputValue setter.
        if (clearVisible)
        {
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "aria-label", Localizer["ClearSearch"].Value);
            builder.AddAttribute(34, "id", Section + "-search-button-clear");
            builder.AddAttribute(35, "class", "input-group-btn btn btn-default customEdit material-symbols-outlined");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearToken));
            builder.AddAttribute(37, "disabled", isLoading);
            builder.AddMarkupContent(38, "<i class=\"fa-solid fa-circle-xmark fa-lg\"></i>");
            builder.CloseElement();
        }

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        builder.AddAttribute(41, "aria-label", Localizer["Search"].Value);
        builder.AddAttribute(42, "id", IsSearchGlobal ? "search-global-button" : "search-button");
        builder.AddAttribute(43, "class", "input-group-btn btn btn-default customEdit material-symbols-outlined");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
        builder.AddAttribute(45, "disabled", isButtonDisabled);
        // The search icon switches to a spinner while a search is loading.
        if (isLoading)
        {
            builder.AddMarkupContent(46, "<i class=\"fa-solid fa-spinner fa-spin\"></i>");
        }
        else
        {
            builder.AddMarkupContent(47, "<i class=\"fa-solid fa-magnifying-glass\"></i>");
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
    
}
