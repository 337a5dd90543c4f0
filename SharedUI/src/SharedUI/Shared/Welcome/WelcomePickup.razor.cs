/*
 * Loads the user's recent pickup items from the server and shows them under a heading as a list of
 * cards. Each card links to its item, with the name in the body and the type in the footer. After
 * loading, a fixed entry pointing to My Tasks is appended. While the list is empty, a loading card
 * is shown instead. A missing access token sends the user to sign in.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Welcome;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.Welcome
{
    public class WelcomePickup : ComponentBase
    {
        /// <summary>
        /// Starts as an empty model so that the first render, before the request completes, can
        /// read the list count.
        /// </summary>
        private WelcomePickupVm? Model { get; set; } = new();

        [Inject]
        private HttpClient Http { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // GetFromJsonAsync can yield null. In that case the Model?. calls below do
                // nothing.
                Model = await Http.GetFromJsonAsync<WelcomePickupVm>("api/welcomepickup");

                // remove 8-th pickup because add "See in my Tasks" to 8-th
                if (Model?.HomePickupDtos.Count == 8)
                {
                    // With exactly 8 items the last one is dropped so that, once the My Tasks
                    // entry is added, there are still 8 cards. Other counts are left as they are,
                    // so 3 items become 4.
                    Model.HomePickupDtos.RemoveAt(Model.HomePickupDtos.Count - 1);
                }
                
                //Add extra item to pickup that only use UriPath link to MyTask list
                Model?.HomePickupDtos.Add(new WelcomePickupDto
                {
                    Oid = 0,
                    Name = Localizer["See more in My Tasks..."],
                    UriPath = "/mytasks",
                    TypeName = Localizer["My Tasks"]
                });
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the user into the sign-in flow, leaving the model as it was.
                exception.Redirect();
            }
        }

        /// <summary>
        /// Texts of at most 100 characters come back unchanged. A longer text above maxlength is
        /// cut to maxlength minus 3 characters plus "...", so a 120-character name with maxlength
        /// 80 becomes 77 characters and an ellipsis, 80 in all.
        /// </summary>
        private static string TextTruncate(int maxlength, string text)
        {
            if (text.Length <= 100)
            {
                return text;
            }

            int textLength = text.Length;
            return textLength > maxlength ? text[..(maxlength - 3)] + "..." : text;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "aria-labelledby", "pickups");

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "id", "pickups");
            builder.AddContent(4, Localizer["Pick up where you left off."].Value);
            builder.CloseElement();

            // Before the request completes the list is empty and the loading card shows. After a
            // successful load, the added My Tasks entry keeps the list from being empty. If Model
            // is null, the comparison is false and an empty list container is rendered.
            if (Model?.HomePickupDtos.Count == 0)
            {
                builder.OpenComponent<MMSmallCardLoading>(5);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "row mt-2");
                builder.AddAttribute(8, "role", "list");

                // A one-based index, used in each card's aria-label as in "2 of 8".
                int position = 1;
                foreach (var pickup in Model?.HomePickupDtos ?? Enumerable.Empty<WelcomePickupDto>())
                {
                    IDictionary<string, object> attributes = new Dictionary<string, object>
                    {
                        { "aria-label", Localizer[$"{pickup.Name} {pickup.TypeName} {position} of {Model?.HomePickupDtos.Count}"] },
                        { "title", pickup.Name }
                    };

                    builder.OpenComponent<MMCardGeneric>(9);
                    builder.AddAttribute(10, "Link", pickup.UriPath);
                    builder.AddAttribute(11, "CardContainerCssClass", "col-md-6 col-lg-3");
                    builder.AddAttribute(12, "AdditionalParameters", attributes);
                    builder.AddAttribute(13, "CardBody", (RenderFragment)(body =>
                    {
                        body.OpenElement(14, "div");
                        body.AddAttribute(15, "class", "pickup-body");
                        // The name may be cut for display, while the full name stays in the card's
                        // title attribute.
                        body.AddContent(16, TextTruncate(80, pickup.Name));
                        body.CloseElement();
                    }));
                    builder.AddAttribute(17, "CardFooter", (RenderFragment)(footer =>
                    {
                        footer.OpenElement(18, "span");
                        footer.AddAttribute(19, "class", "ml-4");
                        footer.AddAttribute(20, "title", pickup.TypeName);
                        footer.AddContent(21, pickup.TypeName);
                        footer.CloseElement();
                    }));
                    builder.CloseComponent();

                    position++;
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
