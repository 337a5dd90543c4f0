/*
 * One top-level entry of the left menu. It marks itself selected when its section title matches
 * the selected section passed in by the parent. On click, it writes its own section into the
 * shared app state as the new selection.
 */
using Metis.WebUI.Shared.LeftSideMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using System.Threading.Tasks;

namespace SharedUI.Shared.LeftSideMenu;

public partial class LeftSideMenuItem : ComponentBase
{
    [Parameter]
    public int Level { get; set; } = 0;

    [Parameter]
    public SectionMenuDto Menu { get; set; } = new SectionMenuDto();

    [Parameter]
    public SubsectionDto? SubMenu { get; set; } = null;

    [Parameter]
    public SectionMenuDto MenuSelected { get; set; } = new SectionMenuDto();

    [Parameter]
    public string? Description { get; set; } = null;

    [Inject]
    private MMAppState State { get; set; }

    bool IsItemSelected = false;

    private SectionMenuDto TrackMenu { get; set; }


    protected override Task OnParametersSetAsync()
    {
        // A null MenuSelected counts as a match, so every item shows as selected when no selection
        // is passed. Otherwise titles are compared: a Menu titled "Sales" against a MenuSelected
        // titled "Sales" gives true.
        if (MenuSelected == null || MenuSelected.Title == Menu?.Title)
        {
            IsItemSelected = true;
        }
        else
        {
            IsItemSelected = false;
        }
        return Task.CompletedTask;
    }

    private void SelectMenuItem()
    {
        TrackMenu = Menu;
        // The shared state is written only when the title differs, so clicking the item that is
        // already selected makes no state update.
        if (TrackMenu != null && TrackMenu.Title != MenuSelected?.Title) State.SetSectionSelected(TrackMenu);
        IsItemSelected = true;
    }

    private string GetColor()
    {
        string result = "transparent";
        if (Menu != null)
        {
            // An empty Color falls back to transparent. A null Color is not equal to "", so it is
            // returned as it is.
            result = Menu.Color != "" ? Menu.Color : result;
        }
        return result;
    }
}
