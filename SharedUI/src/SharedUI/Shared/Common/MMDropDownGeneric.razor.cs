/*
 * Renders a labelled drop-down whose options come from a key/value dictionary, with each key
 * localized for display and each value used as the option value. On first initialization it
 * restores the last filter for a known section from the injected shared app state. It then reports
 * that value through OnSelectionChanged. After that, every change in the browser is written back
 * into SelectedValue and reported again through the same callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    public class MMDropDownGeneric : ComponentBase
    {
        /// <summary>
        /// Holds the current selection; it stays "" unless a section filter is restored or the user
        /// picks an option.
        /// </summary>
        string SelectedValue = "";

        [Parameter]
        public string Title
        {
            get;
            set;
        } = "Select Element:";

        [Parameter]
        public string Section
        {
            get;
            set;
        } = string.Empty;

        [Inject]
        MMAppState State
        {
            get;
            set;
        }

        [Parameter]
        public IDictionary<string, string> Datasource
        {
            get;
            set;
        }

        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null!;

        [Parameter]
        public EventCallback<string> OnSelectionChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Only four Section names are recognised. "MyTask" and "Dashboard" ignore an empty
        /// FilterBy, while "ExploreDatabase" and "MyItems" copy any non-null value, including "".
        /// With an unknown or empty Section, the parent still receives the callback, with "".
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (Section == "MyTask" && !string.IsNullOrEmpty(State.TasksCriteria.FilterBy))
                SelectedValue = State.TasksCriteria.FilterBy;

            if (Section == "ExploreDatabase" && State.NodesCriteria.FilterBy != null)
                SelectedValue = State.NodesCriteria.FilterBy;

            if (Section == "Dashboard" && !string.IsNullOrEmpty(State.DashboardCriteria.FilterBy))
                SelectedValue = State.DashboardCriteria.FilterBy;

            if (Section == "MyItems" && State.ItemsCriteria.FilterBy != null)
                SelectedValue = State.ItemsCriteria.FilterBy;

            OnSelectionChanged.InvokeAsync(SelectedValue);
        }

        void itemSeleccionado()
        {
            OnSelectionChanged.InvokeAsync(SelectedValue);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-auto");
            builder.AddAttribute(2, "style", "width:200px;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "m-types-category form-floating");

            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "id", Section == string.Empty ? "m-types-category" : "m-types-category-section");
            builder.AddAttribute(7, "class", "form-control form-select form-control-sm");
            builder.AddAttribute(8, "aria-label", "Choose a Category");
            builder.AddAttribute(9, "value", BindConverter.FormatValue(SelectedValue));
            // The binder converts the posted string, stores it in SelectedValue and raises
            // OnSelectionChanged. SelectedValue is passed as the existing value for the
            // conversion.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value =>
            {
                SelectedValue = value;
                itemSeleccionado();
            }, SelectedValue));
            // Marks "value" as the attribute this onchange handler updates, so the renderer keeps
            // the select's value in step with the bound field.
            builder.SetUpdatesAttributeName("value");

            // A null Datasource renders an empty select rather than throwing.
            if (Datasource != null)
            {
                foreach (var item in Datasource)
                {
                    // Every option reuses sequence numbers 11 to 13, which the renderer accepts
                    // for repeated content in a loop.
                    builder.OpenElement(11, "option");
                    builder.AddAttribute(12, "value", item.Value);
                    // The dictionary key is looked up in the localizer for the visible text. The
                    // key, not the value, must exist in Resources.
                    builder.AddContent(13, Localizer[item.Key].Value);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        ");

            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "class", "group-selector-label");
            // Always points at "m-types-category", while the select's id only takes that value
            // when Section is empty.
            builder.AddAttribute(17, "for", "m-types-category");
            builder.AddContent(18, Title);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
