/*
 * Shows the views available for a node's current section. On first load it asks the server for the
 * BROWSE region's views, using the section key and XPath from the shared app state, and picks one.
 * It then renders either a management view for that view or a plain browse view. A loader shows
 * until the request ends, and a debug widget lists the chosen view's fields with an action that
 * copies its XML configuration to the clipboard. Rendering is gated by a flag on the shared state,
 * which this component switches on at start, and the component redraws whenever that state raises
 * its change event.
 */
using Metis.Domain.Common.Language;
using Metis.WebUI.Shared.Nodes;
using Metis.WebUI.Shared.Views;
using Blazored.Toast.Services;
using Metis.Domain.Common.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Helpers.AppLanguage;
using SharedUI.Stores;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Web;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.Views;

public class MMViewsContainer : ComponentBase, IDisposable
{    
    [Parameter]
    public MNodeDto Node { get; set; } = new();
    private ViewsVm Model { get; set; } = new();
    /// <summary>
    /// The chosen view. It stays null when the request fails or returns no views, and then the
    /// render falls back to BrowseView.
    /// </summary>
    private ViewVm? View = null;

    [Inject]
    private HttpClient Http { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;
    
    /// <summary>
    /// Starts true so the first render shows the loader. LoadViews clears it once the request has
    /// ended, whether or not it succeeded.
    /// </summary>
    private bool ShowLoader = true;

    [Parameter]
    public string? ViewKey { get; set; } = null;

    [Inject]
    private IToastService ToastService { get; set; } = null!;

    [Inject]
    private IHttpWrapper Repository { get; set; } = null!;

    [Inject]
    private MMAppState State { get; set; } = null!;

    [Inject]   
    private IStringLocalizer<Resources>? Localizer { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Turns rendering on for this container, because ShouldRender reads this shared flag and
        // any other code holding the same state can switch it off.
        State.RenderViewsContainer = true;
        ShowLoader = true;
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribes so that every state change redraws this component. Dispose removes the
        // handler so the shared state no longer calls a disposed component.
        State.ChangeState += StateHasChanged;
        View = null;
        await LoadViews();
    }

    protected override bool ShouldRender()
    {
        return State.RenderViewsContainer;
    }

    public void Dispose()
    {
        State.ChangeState -= StateHasChanged;
    }

    private async Task LoadViews()
    {
        try
        {
            // When there is no current context, the section and XPath values in the query string
            // are left empty.
            var url = "api/views/views?section=" + State.CurrentContext?.SectionKey + "&region=BROWSE" + "&xpathContext=" + State.CurrentContext?.XPath;
            try
            {
                var response = await Repository.Get<ViewsVm>(url);

                if(response is { Error: false })
                {
                    Model = response.Response;
                    if (Model is not null && Model.Views.Count > 0)
                    {
                        // A ViewKey that matches some DisplayKey wins; otherwise the last view is
                        // used. With views A, B, C, a ViewKey of "B" picks B, while "X" or no key
                        // picks C.
                        if (ViewKey is not null && ViewKey.Length > 0)
                        {
                            if (Model?.Views.Exists(v => v.DisplayKey.Equals(ViewKey)) ?? false)
                            {
                                View = Model?.Views.Find(v => v.DisplayKey.Equals(ViewKey));
                            }
                            else
                            {
                                View = Model?.Views.Last();
                            }

                            if (View is null)
                            {
                                View = Model?.Views.Last();
                            }
                        }
                        else
                        {
                            View = Model?.Views.Last();
                        }
                    }
                }
                
            }
            catch (Exception ex) when (ex is not AccessTokenNotAvailableException)
            {
                // Errors other than a missing access token are only written to the console. The
                // loader is still cleared and, with no view chosen, BrowseView is shown.
                Console.WriteLine("M_ERROR: " + ex.Message);
            }        
        }
        catch (AccessTokenNotAvailableException ex)
        {
            // A missing access token is not caught by the inner filter and lands here, where
            // Redirect sends the user into the sign-in flow.
            ex.Redirect();
        }

        ShowLoader = false;
       
        // Queues a redraw with the loaded view. It only appears if the shared render flag is still
        // true.
        StateHasChanged();
    }

    public async Task CopyXmlConfig()
    {
        if (View is not null)
        {
            // Relies on a JavaScript function named generics.copyClipboard being loaded on the
            // page.
            await JS.InvokeVoidAsync("generics.copyClipboard", View.XmlConfig);
            ToastService.ShowInfo("ProcedureKey copied");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a node that has a positive Oid, nothing is rendered, not even the loader.
        if (Node is null || Node.Oid <= 0)
        {
            return;
        }

        if (ShowLoader)
        {
            builder.OpenComponent<MMLoaderGeneric>(0);
            builder.CloseComponent();
            return;
        }

        // Copied into a local so the debug fragments below capture the view chosen for this
        // render.
        var view = View;

        if (view is not null)
        {
            builder.OpenComponent<DebugWidget>(1);
            builder.AddAttribute(2, "Body", (RenderFragment)(body =>
            {
                AddDebugLine(body, 3, "ViewOid", view.Oid);
                AddDebugLine(body, 4, "DisplayKey", view.DisplayKey);
                AddDebugLine(body, 5, "Acid", view.Acid);
                AddDebugLine(body, 6, "Editable", view.Editable);
                AddDebugLine(body, 7, "Sequence", view.Sequence);
                AddDebugLine(body, 8, "Name", view.Name);
            }));
            builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
            {
                // The copy action is listed only when the XML config passes IsUseful.
                if (view.XmlConfig.IsUseful())
                {
                    actions.OpenElement(10, "li");
                    actions.OpenElement(11, "a");
                    actions.AddAttribute(12, "class", "dropdown-item");
                    actions.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyXmlConfig));
                    actions.AddContent(14, "Copy XML config");
                    actions.CloseElement();
                    actions.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        if (view is not null)
        {
            builder.OpenComponent<ManageView>(15);
            builder.AddAttribute(16, "Node", Node);
            builder.AddAttribute(17, "View", view);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BrowseView>(18);
            builder.AddAttribute(19, "Node", Node);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Writes one paragraph with the label in bold followed by the value.
    /// </summary>
    private static void AddDebugLine(RenderTreeBuilder builder, int sequence, string label, object? value)
    {
        builder.OpenElement(sequence, "p");
        builder.AddMarkupContent(sequence, $"<strong>{label}:</strong> ");
        builder.AddContent(sequence, value);
        builder.CloseElement();
    }
}
