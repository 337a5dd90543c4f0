/*
 * Collapsible group of subsections in the left menu. A click or either Enter key flips a local
 * open flag. The constants hold the CSS class strings for the open state and for the arrow
 * direction.
 */
using Metis.WebUI.Shared.LeftSideMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace SharedUI.Shared.LeftSideMenu;

public partial class LeftSideMenuSubitem : ComponentBase
{
    private const string Display = "block";
    private const string Open = "menu-is-opening menu-open";
    /// <summary>
    /// The closed arrow is the same down-angle icon rotated 270 degrees, so it points right.
    /// </summary>
    private const string ArrowClose = "right fa-solid fa-angle-down fa-rotate-270";
    private const string ArrowOpen = "right fa-solid fa-angle-down";

    [Parameter]
    public int Level { get; set; } = 2;

    [Parameter]
    public string? Icon { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string Color { get; set; }

    [Parameter]
    public string? Description { get; set; } = null;

    [Parameter]
    public List<SubsectionDto> Subsections { get; set; } = null;

    /// <summary>
    /// Starts closed. The flag belongs to this instance only, so it resets whenever the component
    /// is created again.
    /// </summary>
    private bool IsSelected = false;

    private void Selected()
    {
        IsSelected = !IsSelected;
    }

    public void Enter(KeyboardEventArgs e)
    {
        // e.Code names the physical key, so both the main Enter and the keypad Enter are checked.
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            Selected();
        }
    }
}
