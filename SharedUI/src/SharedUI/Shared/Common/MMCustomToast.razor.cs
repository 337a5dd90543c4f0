/*
 * Renders an empty alert div with ARIA attributes carrying Message and, as a side effect of
 * rendering, shows a Blazored toast whose kind is chosen by ToastType. Since ShowToast runs inside
 * BuildRenderTree, each render of this component raises one more toast.
 */
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System;

namespace SharedUI.Shared.Common
{
    public class MMCustomToast : ComponentBase
    {
        [Parameter]
        public string Message { get; set; } = "";

        [Parameter]
        public string ToastType { get; set; } = "";

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject]
        private IToastService toastService { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // A plain "key" HTML attribute, not the Blazor @key directive; it gets a new Guid on
            // every render.
            builder.AddAttribute(1, "key", Guid.NewGuid());
            builder.AddAttribute(2, "role", "alert");
            builder.AddAttribute(3, "aria-live", "assertive");
            builder.AddAttribute(4, "aria-busy", "false");
            builder.AddAttribute(5, "aria-label", Message);
            // Called between opening and closing the div, but it adds nothing to the render tree;
            // it only calls the toast service.
            ShowToast();
            builder.CloseElement();
        }

        private void ShowToast()
        {
            // The match is exact and case-sensitive: "Warning", an empty string or any unknown
            // value falls through to the info toast.
            switch (ToastType)
            {
                case "warning":
                    toastService.ShowWarning(Message);
                    break;
                case "error":
                    toastService.ShowError(Message);
                    break;
                case "success":
                    toastService.ShowSuccess(Message);
                    break;
                case "info":
                default:
                    toastService.ShowInfo(Message);
                    break;
            }
        }
    }
}
