/*
 * Shows a searchable set of cards, one per MethodDto in Methods.HomeMethodsDtos, grouped under
 * headings by Group. The parameter's list is also the list that is displayed. After each render
 * the largest list seen is copied into allMethods, and each search overwrites HomeMethodsDtos with
 * the matches found in that cache. An empty search restores the whole cache. Picking a card, by
 * link or by Enter, sets the current context in MMAppState and raises StateChanged. It then
 * navigates to /new/{Oid} and fires ItemSeleccionado. After a search, a hidden live-region alert
 * announces how many cards were rendered.
 */
using Metis.WebUI.Shared.Home;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedUI.Shared.LeftSideMenu
{
    public class NewActionsItems : ComponentBase, IDisposable
    {
        /// <summary>
        /// Replaced by a new dictionary before each card is built, so each card keeps its own
        /// attribute set.
        /// </summary>
        private Dictionary<string, object> _extraAttributesCard = new Dictionary<string, object>();
        private string _searched = string.Empty;
        /// <summary>
        /// Counts the cards written during the current render; it is reset at the start of the
        /// grouped output and read by the alert text.
        /// </summary>
        private int _elementsFounded = 0;
        /// <summary>
        /// Set by OnClickFind and cleared after the alert is emitted and after each render, so the
        /// alert appears only in the render that follows a search.
        /// </summary>
        public bool _showInitialAlert = false;
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        MMAppState State { get; set; }

        [Parameter]
        public MethodVm Methods { get; set; }
        [Parameter]
        public EventCallback ItemSeleccionado { get; set; }

        private List<MethodDto> allMethods { get; set; }

        [Parameter]
        public bool focusSearch { get; set; }
        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Methods may still be null here, in which case there are no items to cache.
            var allItems = Methods?.HomeMethodsDtos.Select(m => m).ToList() ?? new List<MethodDto>();
            // Treats a missing cache as size 0, so the first non-empty list is always cached.
            var itemsCant = allMethods == null ? 0 : allMethods.Count();
            // The cache is replaced only by a strictly longer list, so a filtered list never
            // overwrites it: with 12 cached and a search leaving 3 shown, 3 > 12 is false and the
            // 12 stay.
            if (allItems.Count > itemsCant)
            {
                // Stores a separate list, so later reassignments of HomeMethodsDtos do not change
                // the cache.
                allMethods = allItems.ToList();
            }
            // Clearing here means a later render with no new search does not show the alert again.
            _showInitialAlert = false;
            base.OnAfterRender(firstRender);
        }
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }

        void OnClickFind(string searched)
        {
            // searched must be non-null; text made only of whitespace counts as empty and restores
            // the full cached list.
            if (searched.Trim().Equals(""))
            {
                Methods.HomeMethodsDtos = allMethods.Select(m => m).ToList();
                _searched = "";
            }
            else
            {
                _searched = searched;
                // Each search filters the full cached list. The shown list is filtered only
                // before the first render has cached it.
                if (allMethods == null)
                {
                    // Upper-casing both sides with the invariant culture makes the match
                    // case-insensitive; for example "rep" matches a Name of "Report". Either Name
                    // or Description may contain the text.
                    Methods.HomeMethodsDtos = Methods.HomeMethodsDtos.Where(m => m.Description.ToUpperInvariant().Contains(searched.ToUpperInvariant())
                    || m.Name.ToUpperInvariant().Contains(searched.ToUpperInvariant())).ToList();
                }
                else
                {
                    Methods.HomeMethodsDtos = allMethods.Where(m => m.Description.ToUpperInvariant().Contains(searched.ToUpperInvariant())
                    || m.Name.ToUpperInvariant().Contains(searched.ToUpperInvariant())).ToList();
                }
            }
            // The flag is normally false before a search, because rendering and OnAfterRender
            // clear it, so this toggle sets it and the next render shows the alert.
            _showInitialAlert = !_showInitialAlert;
        }
        private void CardSeleccionada()
        {
            ItemSeleccionado.InvokeAsync();
        }

        private void SelectMethod(MethodDto method)
        {
            // The context is changed and StateChanged is raised before navigation, so subscribers
            // see the new region, identity and section.
            State.CurrentContext.RegionKey = "SHORTCUTS";
            State.CurrentContext.Identity = "1";
            State.CurrentContext.SectionKey = "HOME";
            State.StateChanged();
            NavigationManager.NavigateTo($"/new/{method.Oid}");
            // ItemSeleccionado is raised after NavigateTo has been called.
            CardSeleccionada();
        }

        public void Enter(KeyboardEventArgs e, MethodDto method)
        {
            // Both the main Enter key and the keypad Enter key select the method.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectMethod(method);
            }
        }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        /// <summary>
        /// Returns "" for null, the text unchanged when it is no longer than lenghtReq, and
        /// otherwise its first lenghtReq characters plus "..."; for example ("abcdef", 3) gives
        /// "abc...".
        /// </summary>
        string maxLenghtTo(string cadena, int lenghtReq)
        {
            if (cadena == null)
            {
                return "";
            }
            if (cadena.Length > lenghtReq)
            {
                string cadenaCut = cadena.Substring(0, lenghtReq) + "...";
                return cadenaCut;
            }
            else
            {
                return cadena;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            // With no Methods, only the empty container div is rendered.
            if (Methods != null)
            {
                builder.OpenComponent<MMSearchTexGroup>(3);
                builder.AddAttribute(4, "OnClickFind", EventCallback.Factory.Create<string>(this, OnClickFind));
                builder.AddAttribute(5, "SetFocus", focusSearch);
                builder.CloseComponent();
                builder.AddMarkupContent(6, "\r\n        <br>");

                // GroupBy keeps groups in the order they first appear, so groups A, B, A, C give
                // the representatives A, B, C and the headings follow that order.
                var distinctGroup = Methods.HomeMethodsDtos.GroupBy(m => m.Group).Select(m => m.First()).ToList();
                var groupedMethods = new List<MethodDto>[distinctGroup.Count];
                for (int i = 0; i < groupedMethods.Length; i++)
                {
                    var groupName = distinctGroup[i].Group;
                    // Collects each group's members in list order. Each group has at least one
                    // member, which the heading below uses through group[0].
                    groupedMethods[i] = Methods.HomeMethodsDtos.Where(m => m.Group == groupName).ToList();
                }

                // The array is empty only when HomeMethodsDtos is empty, for example after a
                // search with no match, which leads to the no-results branch.
                if (groupedMethods.Length != 0)
                {
                    // The count restarts on each render, so it reflects only the cards written in
                    // this pass.
                    _elementsFounded = 0;
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "row");
                    builder.AddAttribute(9, "data-masonry", "{\"percentPosition\": true }");
                    foreach (var group in groupedMethods)
                    {
                        builder.OpenElement(11, "div");
                        builder.AddAttribute(12, "class", "row");
                        builder.OpenElement(14, "h2");
                        builder.AddAttribute(15, "style", "height:4rem");
                        builder.AddContent(17, group[0].Group);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(18, "\r\n                    ");
                        builder.OpenElement(19, "div");
                        builder.AddAttribute(20, "class", "row");
                        builder.AddAttribute(21, "title", group[0].Group);
                        builder.AddAttribute(22, "role", "listbox");
                        for (int index = 0; index < group.Count; index++)
                        {
                            _elementsFounded++;
                            var method = group[index];
                            string MetodoCut = maxLenghtTo(method.Description, 100);
                            _extraAttributesCard = new Dictionary<string, object>();
                            // Positions are counted within the group; the first card of a
                            // five-card group named "X" reads "1 {of} 5, X", with "of" taken from
                            // the localizer.
                            _extraAttributesCard.Add("aria-label", $"{index + 1} {Localizer["of"]} {group.Count}, {method.Name}");
                            _extraAttributesCard.Add("role", "button");
                            _extraAttributesCard.Add("style", "height:12rem");

                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "role", "listitem");
                            builder.AddAttribute(26, "class", "col-md-4 mm-card-new-item");
                            string link = $"/new/{method.Oid}";
                            builder.OpenComponent<MMCardGeneric>(28);
                            builder.AddAttribute(29, "Link", link);
                            builder.AddAttribute(30, "CardBodyVariation", "card-body-news");
                            builder.AddAttribute(31, "CardContainerCssClass", (string)null);
                            builder.AddAttribute(32, "CardActionLaunched", EventCallback.Factory.Create(this, CardSeleccionada));
                            builder.AddAttribute(33, "AdditionalParameters", (IDictionary<string, object>)_extraAttributesCard);
                            // method and MetodoCut are declared inside the loop body, so each
                            // card's fragment captures that iteration's values.
                            builder.AddAttribute(34, "CardBody", (RenderFragment)(body =>
                            {
                                body.OpenElement(35, "span");
                                body.AddAttribute(36, "style", "font-weight:bold;height:1em");
                                body.AddContent(38, method.Name);
                                body.CloseElement();
                                body.AddMarkupContent(39, "\r\n                                        ");
                                body.OpenElement(40, "span");
                                body.AddAttribute(41, "class", "card-container");
                                body.AddAttribute(42, "style", "max-height:10em;font-size:inherit;");
                                body.AddAttribute(43, "title", MetodoCut);
                                body.AddContent(45, MetodoCut);
                                body.CloseElement();
                            }));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    if (_showInitialAlert)
                    {
                        // An empty search gives "N items found"; otherwise the searched text is
                        // appended, for example "3 items found for 'rep'".
                        string alertText = _searched.Trim().Equals("")
                            ? $"{_elementsFounded} items found"
                            : $"{_elementsFounded} items found for '{_searched}'";
                        builder.OpenElement(46, "div");
                        builder.AddAttribute(47, "role", "alert");
                        builder.AddAttribute(48, "aria-live", "assertive");
                        builder.AddAttribute(49, "aria-busy", "false");
                        // Opacity 0 hides the element visually but keeps it available to assistive
                        // technology, and the assertive live region makes a screen reader announce
                        // the count.
                        builder.AddAttribute(50, "style", "opacity:0;");
                        builder.AddAttribute(51, "aria-label", alertText);
                        builder.CloseElement();
                        // Cleared during rendering, so the alert is written once per search.
                        _showInitialAlert = false;
                    }
                }
                else
                {
                    // Unlike the search alert, this no-results alert is rendered whenever there
                    // are no groups, whatever the state of _showInitialAlert.
                    builder.OpenComponent<NoInformationMessage>(53);
                    builder.AddAttribute(54, "Type", "warning");
                    builder.AddAttribute(55, "Message", $"{Localizer["No results found"]}.");
                    builder.CloseComponent();
                    builder.AddMarkupContent(56, "\r\n            ");
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "role", "alert");
                    builder.AddAttribute(59, "aria-live", "assertive");
                    builder.AddAttribute(60, "aria-busy", "false");
                    builder.AddAttribute(61, "style", "opacity:0;");
                    builder.AddAttribute(62, "aria-label", (string)Localizer["No results found"]);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
