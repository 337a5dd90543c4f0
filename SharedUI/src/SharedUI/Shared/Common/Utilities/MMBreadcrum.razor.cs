/*
 * Renders the breadcrumb trail kept in the shared MMAppState, followed by a debug widget that
 * shows the current context. On initialization the component subscribes StateHasChanged to the
 * state's ChangeState event and removes it on Dispose, so every raised change re-renders the trail
 * from what the state then holds. Clicking an intermediate link calls DeleteBreadcrumbItems, which
 * asks the shared state to clean its breadcrumb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metis.WebUI.Shared.Common.Breadcrum;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using System.Net.Http.Json;
using SharedUI.Shared.Methods.Controls;

namespace SharedUI.Shared.Common.Utilities
{
    public class MMBreadcrum : ComponentBase, IDisposable
    {
        /// <summary>
        /// Scoping attribute written onto each element and each inline markup tag, so the
        /// component's isolated CSS matches them.
        /// </summary>
        private const string ScopeId = "b-nwcskj40sy";

        /// <summary>
        ///      Get or set the translations for the breadcrumb
        /// </summary>
        [Inject]
        private IStringLocalizer<Resources> Localizer
        {
            get; set;
        }

        /// <summary>
        /// Get or set the state of the application
        /// </summary>
        [Inject]
        private MMAppState State { get; set; }

        /// <summary>
        /// Dispose according to IDisposable
        /// </summary>
        public void Dispose()
        {
            // Must mirror the subscription in OnInitialized; a handler left attached would keep
            // calling StateHasChanged on a disposed component whenever the state changes.
            State.ChangeState -= StateHasChanged;
        }

        /// <summary>
        ///     On Initialized Component
        /// </summary>
        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }

        /// <summary>
        /// Handler for intermediate links; it asks the shared state to clean the breadcrumb through
        /// CleanBreadCrum, and the index passed in is the clicked item's Level.
        /// </summary>
        private void DeleteBreadcrumbItems(int index)
        {
            List<MBreadcrumbItem> lItems = State.Breadcrumb?.ListBreadcrumb?
                .Where(item => item.Level <= index).ToList();
            State.CleanBreadCrum();
        }

        /// <summary>
        ///     Renders the breadcrumb trail and the debug information of the current context
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-breadcrum p-0");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "nav");
            builder.AddAttribute(4, "aria-label", "breadcrumb");
            builder.AddAttribute(5, ScopeId);

            builder.OpenElement(6, "ol");
            builder.AddAttribute(7, "class", "breadcrumb mm-breadcrum-ol");
            builder.AddAttribute(8, ScopeId);

            // State.Breadcrumb must itself be non-null, since it is dereferenced directly here; a
            // null list is shown as a single home link holding a loading control.
            if (State.Breadcrumb.ListBreadcrumb == null)
            {
                builder.OpenElement(9, "li");
                builder.AddAttribute(10, "class", "breadcrumb-item");
                builder.AddAttribute(11, ScopeId);
                builder.OpenElement(12, "a");
                builder.AddAttribute(13, "href", "/home");
                builder.AddAttribute(14, ScopeId);
                builder.OpenComponent<MMControlLoading>(15);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // A 1-based position, compared with the list count to detect the last item.
                int position = 1;
                // Sequence numbers repeat on every pass and no keys are set, so the diff matches
                // items by their order in the list. Example with [Home, Orders, Detail]: Home
                // becomes a linked house icon, Orders a link with a click handler and Detail plain
                // text.
                foreach (MBreadcrumbItem item in State.Breadcrumb?.ListBreadcrumb)
                {
                    // Checked before the last-item test, so a Home entry is always an icon: plain
                    // markup when it is the only item, and a link otherwise.
                    if (item.Title == "Home")
                    {
                        if (State.Breadcrumb?.ListBreadcrumb.Count == 1)
                        {
                            builder.AddMarkupContent(16, "<li class=\"breadcrumb-item\" " + ScopeId + "><i class=\"fa-solid fa-house\" " + ScopeId + "></i></li>");
                        }
                        else
                        {
                            builder.OpenElement(17, "li");
                            builder.AddAttribute(18, "class", "breadcrumb-item");
                            builder.AddAttribute(19, ScopeId);
                            builder.OpenElement(20, "a");
                            builder.AddAttribute(21, "href", item.Url);
                            builder.AddAttribute(22, "aria-label", (string)Localizer[item.Title]);
                            builder.AddAttribute(23, ScopeId);
                            builder.AddMarkupContent(24, "<i class=\"fa-solid fa-house\" " + ScopeId + "></i>");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    else if (position == State.Breadcrumb?.ListBreadcrumb.Count)
                    {
                        builder.OpenElement(25, "li");
                        builder.AddAttribute(26, "class", "breadcrumb-item");
                        builder.AddAttribute(27, ScopeId);
                        builder.AddContent(28, (string)Localizer[item.Title]);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(29, "li");
                        builder.AddAttribute(30, "class", "breadcrumb-item");
                        builder.AddAttribute(31, ScopeId);
                        builder.OpenElement(32, "a");
                        builder.AddAttribute(33, "href", item.Url);
                        // The lambda captures the per-iteration item, so each link passes its own
                        // Level; no preventDefault is set, so the href still navigates.
                        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteBreadcrumbItems(item.Level)));
                        builder.AddAttribute(35, ScopeId);
                        builder.AddContent(36, (string)Localizer[item.Title]);
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    position++;
                }
            }

            // Closes the ol and the nav; the outer div stays open so that the debug widget renders
            // inside it.
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(37, "\r\n    ");
            builder.OpenComponent<DebugWidget>(38);
            // The body reads CurrentContext with null checks but dereferences SystemInfo directly,
            // so SystemInfo must be set before rendering.
            builder.AddAttribute(39, "Body", (RenderFragment)(body =>
            {
                body.AddMarkupContent(40, "\r\n            Section: ");
                body.AddContent(41, State.CurrentContext?.SectionKey);
                body.AddContent(42, " | xpath: ");
                body.AddContent(43, State.CurrentContext?.XPath);
                body.AddContent(44, " | Identity: ");
                body.AddContent(45, State.CurrentContext?.Identity);
                body.AddContent(46, " | Region: ");
                body.AddContent(47, State.CurrentContext?.RegionKey);
                body.AddContent(48, " | TimeZone: ");
                body.AddContent(49, State.SystemInfo.TimeZoneDate);
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
