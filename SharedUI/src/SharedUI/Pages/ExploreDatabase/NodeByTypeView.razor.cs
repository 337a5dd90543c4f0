/*
 * Shows the explorer page for one node type, named by the TypeKey route segment. Each time
 * parameters are set, the breadcrumb is rebuilt and the types API is queried. A successful reply
 * replaces Model and, after a one-second pause, fills InfoPage from the type's name and
 * description. Rendering reads that state: the tab title comes from Model.TypeName, and the header
 * and detail component appear only once InfoPage exists.
 */
using System.Text.Json;
using System.Web;
using Metis.WebUI.Shared.ExploreDatabase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Pages.ExploreDatabase;

[Route("/explorer/types/{TypeKey}")]
public class NodeByTypeView : MPageManager
{
    [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
    [Inject] private IHttpWrapper Repository { get; set; } = null!;
    [Inject] public HttpClient HttpClient { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    [Inject] MMAppState State { get; set; } = null!;
    [Parameter] public string TypeKey { get; set; }
    
    public NodesVM? Model { get; set; } = new NodesVM();
    
    private Dictionary<string, string> _datosQuery = new();

    private readonly List<string> _defaults = new()
    {
        "false",
        "",
        "0"
    };
    

    public Metis.WebUI.Shared.Common.Models.InfoPageVm? InfoPage { get; set; }

    private string _section { get; set; }
    
    protected  override async Task OnInitializedAsync()
    {
    }

    /// <summary>
    /// This runs on first load and again whenever TypeKey changes, so moving to another type
    /// refetches without recreating the page.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await BuildExplorerTypesSimpleBreadcrum();
        await GetTypes();
    }

    private async Task GetTypes()
    {
        try
        {
            // Only the first segment of the base-relative path is kept, so "explorer/types/abc"
            // gives "explorer".
            var mpath = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            _section  = mpath.Split("/").FirstOrDefault();
            var query = GetQuery();
            var response = await Repository.Get<NodesVM>("api/types?" + query);
            // On an error reply, Model and InfoPage keep their previous values, so the page goes
            // on showing the last loaded type or stays empty.
            if (!response.Error)
            {
                Model = response.Response;
                
                // InfoPage is assigned only after this pause, so the header and detail block
                // appear at least a second after the data arrives.
                await Task.Delay(1000);
                Console.Write("Waiting for types");
                InfoPage = new()
                {
                    Identity = "1",
                    Xpath = "SYSTEM_ROOT",
                    SectionKey = "EXPLORER",
                    Name = Model.TypeName ?? "",
                    Title = Model.TypeName ?? "",
                    Description = Model.Description ?? "",
                    IsSection = false
                };
                
            }
        }
        catch(AccessTokenNotAvailableException exception)
        {
            // A missing access token sends the browser to the sign-in flow instead of surfacing
            // the exception.
            exception.Redirect();
        }
    }

    private string GetQuery()
    {
        _datosQuery ??= new();
        _datosQuery["typekey"] = TypeKey;
        
        
        // Entries whose lowercased value is "false", "" or "0" are dropped, and only values are
        // URL-encoded. For example, TypeKey "Big Type" gives "typekey=Big+Type", while TypeKey "0"
        // gives an empty query. TypeKey must not be null, because each value is lowercased.
        return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x =>
            x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Model starts as an empty NodesVM, so this can render before the first fetch completes.
        builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, Model.TypeName)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<AuthorizeView>(4);
        builder.AddAttribute(5, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(_ => RenderAuthorized));
        builder.AddAttribute(14, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(_ => RenderNotAuthorized));
        builder.CloseComponent();
    }

    private void RenderAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "main");
        // The main element is always emitted, but it stays empty until a fetch has succeeded.
        if (InfoPage != null)
        {
            builder.OpenComponent<MMDynamicPageInfo>(7);
            builder.AddAttribute(8, "PageInfo", InfoPage);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n                ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");
            builder.OpenComponent<SharedUI.Shared.ExploreDatabase.NodesByTypeDetail>(12);
            builder.AddAttribute(13, "TypeKey", TypeKey);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void RenderNotAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SharedUI.Shared.RedirectToLogin>(15);
        builder.CloseComponent();
    }
}
