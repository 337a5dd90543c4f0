/*
 * Left-hand section menu component. It re-renders whenever the shared app state raises its change
 * event. Its Load step fetches the menu from api/menu, stores the sections in that shared state,
 * and picks the first section when none is selected yet.
 */
using Metis.WebUI.Shared.LeftSideMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SharedUI.Shared.LeftSideMenu;
public partial class LeftSideMenu : ComponentBase, IDisposable
{
    [Inject]
    public HttpClient? Http { get; set; } = null;

    [Inject]
    MMAppState State{ get; set; }

    [Inject]
    SharedUI.Repositories.IHttpWrapper Repository { get;set; }
    protected override async Task OnInitializedAsync()
    {
        // Pairs with the unsubscribe in Dispose, so the shared state stops calling into this
        // component once it is gone.
        State.ChangeState += StateHasChanged;
    }
    public SectionMenuVM? Model { get; set; } = new SectionMenuVM();
    async Task Load()
    {
        try
        {
            string url = "api/menu";
            var response = await Repository.Get<SectionMenuVM>(url);
            // On an error response nothing is assigned, so Model, Sections and the shared state
            // keep their earlier values.
            if (!response.Error)
            {
                Model = response.Response;
                Sections = Model?.SectionMenuDto;
                State.SetSections(Sections);
                // A default is set only when nothing is selected, so an existing choice survives a
                // reload of the menu.
                if(State.SectionSelected == null)
                    State.SetSectionSelected(Sections.FirstOrDefault());
            }

        }
        catch (AccessTokenNotAvailableException exception)
        {
            // With no access token available, Redirect sends the user to sign in, and the menu
            // stays as it was.
            exception.Redirect();
        }
    }
    public List<SectionMenuDto> Sections = new List<SectionMenuDto>();

    public SectionMenuDto SectionSelected = new SectionMenuDto();

    public void Dispose()
    {
        State.ChangeState -= StateHasChanged;
    }
}
