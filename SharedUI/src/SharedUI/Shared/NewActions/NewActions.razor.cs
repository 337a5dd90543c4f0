/*
 * Button and modal for new actions. The method list is fetched from api/homemethods once at start
 * and again each time the modal opens. Toggling re-renders the component, then calls the
 * JavaScript helper focusOn to move focus: to the search field when the modal is open, back to the
 * button when it is closed. The keyboard handlers send Enter, keypad Enter and Space to that same
 * toggle.
 */
using Metis.WebUI.Shared.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SharedUI.Shared.NewActions;

public partial class NewActions : ComponentBase
{
    [Parameter]
    public bool ShowModal { get; set; } = false;
    MethodVm _methods = new MethodVm();
    [Inject]
    HttpClient Http { get; set; } = null;

    [Inject]
    MMAppState State { get; set; } = null;

    [Inject]
    IJSRuntime JS { get; set; } = null;

    ElementReference _modalWindow;

    public string Title { get; private set; }

    private ElementReference? firsObj { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            _methods = await Http.GetFromJsonAsync<MethodVm>($"api/homemethods");
        }
        catch (AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
        }
    }

    async Task SwShowModal()
    {
        // Flips the local flag. If the parent sets parameters again, its ShowModal value
        // overwrites this one.
        ShowModal = ShowModal ? false : true;
        if (ShowModal)
        {
            try
            {
                _methods = await Http.GetFromJsonAsync<MethodVm>($"api/homemethods");
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Closes the modal before redirecting to sign-in, and returns so no render or
                // focus call follows.
                ShowModal = false;
                exception.Redirect();
                return;
            }
            catch (HttpRequestException)
            {
                // A failed request leaves the modal closed. Execution goes on, so focus returns to
                // the new button.
                ShowModal = false;
            }
        }
        // Requests a render before the focus call, so the selector below can match the markup for
        // the new open or closed state.
        StateHasChanged();
        var focusAfterOn = ShowModal ? ".modal .input-search" : ".mm-btn-new";
        await JS.InvokeVoidAsync("focusOn", focusAfterOn);
    }

    public void Enter(KeyboardEventArgs e)
    {
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            // The returned task is not awaited, so this handler ends before the fetch and the
            // focus move finish.
            SwShowModal();
        }
    }

    bool focusInSearch = true;
    public void KeyPressed(KeyboardEventArgs e)
    {
        switch (e.Code)
        {
            case "NumpadEnter":
            case "Space":
            case "Enter":
                SwShowModal();
                break;
            case "Tab":
                // Tab only sets focusInSearch and does not toggle the modal.
                focusInSearch = true;
                break;
            default:
                break;
        }
    }

}
