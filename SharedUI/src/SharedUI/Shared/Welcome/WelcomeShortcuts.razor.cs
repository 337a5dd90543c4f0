/*
 * Loads the user's shortcut list from the server and shows each shortcut as a card in a list, with
 * the description in the body and the title in the footer. The footer is coloured from the
 * shortcut's own colour values. While the list is empty, a loading card is shown instead, and a
 * missing access token sends the user to sign in.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Welcome;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.Welcome;

public class WelcomeShortcuts : ComponentBase
{
    [Inject]
    public HttpClient Http { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; } = null!;

    public WelcomeShortcuts()
    {
        // Starts empty so BuildRenderTree can read Count before the request finishes.
        Shortcuts = new List<WelcomeShorcutsVm>();        
    }

    [Inject]
    private NavigationManager? Navigation { get; set; }

    public List<WelcomeShorcutsVm>? Shortcuts { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var result = await Http.GetFromJsonAsync<List<WelcomeShorcutsVm>>("api/WelcomeShortcuts");
            // A null response becomes an empty list. Because rendering treats an empty list as
            // still loading, the loading card then stays on screen.
            Shortcuts = result ?? Enumerable.Empty<WelcomeShorcutsVm>().ToList();
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect sends the user into the sign-in flow, and Shortcuts keeps its earlier list.
            exception.Redirect();
        }
    }

    private void NavTo(string? url)
    {
        Navigation?.NavigateTo(url);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "aria-labelledby", "shortcuts");

        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "id", "shortcuts");
        builder.AddContent(4, Localizer["Click on shortcuts below to get started on your work."].Value);
        builder.CloseElement();

        // The null-forgiving operator holds as long as Shortcuts is never set to null. The
        // constructor and the load both assign a list.
        if (Shortcuts!.Count == 0)
        {
            builder.OpenComponent<MMSmallCardLoading>(5);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mt-2");
            builder.AddAttribute(8, "role", "list");

            int position = 1;
            foreach (var shortcut in Shortcuts)
            {
                IDictionary<string, object> attributes = new Dictionary<string, object>
                {
                    { "aria-label", $"{shortcut.Title} {shortcut.Description} {position} of {Shortcuts.Count}" }
                };

                // The grid column classes sit on this wrapper, which carries the listitem role,
                // because the card itself gets a blank container class.
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "role", "listitem");
                builder.AddAttribute(11, "class", "col-md-6 col-lg-3");

                builder.OpenComponent<MMCardGeneric>(12);
                builder.AddAttribute(13, "Link", shortcut.Uri);
                builder.AddAttribute(14, "CardContainerCssClass", " ");
                builder.AddAttribute(15, "CardAdditionalCssClass", "welcome-card-shortcut-decor cursor-pointer");
                // shortcut.Color is placed into an inline style as is, so it has to be a CSS
                // colour value for the footer background to show.
                builder.AddAttribute(16, "CardFooterStyle", "background-color:" + shortcut.Color + ";");
                builder.AddAttribute(17, "AdditionalParameters", attributes);
                builder.AddAttribute(18, "CardBody", (RenderFragment)(body =>
                {
                    body.OpenElement(19, "div");
                    body.AddAttribute(20, "class", "shortcut-text");
                    body.AddContent(21, shortcut.Description);
                    body.CloseElement();
                }));
                builder.AddAttribute(22, "CardFooter", (RenderFragment)(footer =>
                {
                    footer.OpenElement(23, "span");
                    // The footer text colour comes from ColorTetxFooter, in the same inline-style
                    // way.
                    footer.AddAttribute(24, "style", "color: " + shortcut.ColorTetxFooter);
                    footer.AddAttribute(25, "class", "ml-4");
                    footer.AddAttribute(26, "title", shortcut.Title);
                    footer.AddContent(27, shortcut.Title);
                    footer.CloseElement();
                }));
                builder.CloseComponent();

                builder.CloseElement();

                position++;
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
