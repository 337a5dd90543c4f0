/*
 * Loads the current user's metrics from "api/MyMetrics" when the component initializes and, if any
 * months come back, builds the area chart config from their day counts and year/month labels. It
 * also forwards a show/hide button toggle to a JavaScript helper. A missing access token sends the
 * user through the authentication redirect instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.MyMetrics;
using Metis.WebUI.Shared.Welcome;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using SharedUI.Localization;
using SharedUI.Shared.ChartsConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SharedUI.Shared.Welcome
{
    public partial class WelcomeMetrics
    {
        [Inject] public HttpClient? Http { get; set; } = null;
        [Inject] private IJSRuntime? JS { get; set; } = null;
        [Inject] private IStringLocalizer<Resources>? Localizer { get; set; } = null;
        private AreaChart? _config;

        private void ChangeButtonDetail(string id, string showText, string hideText)
        {
            try
            {
                // Passes the element id and both labels to the JavaScript function; the returned
                // task is not awaited.
                JS?.InvokeVoidAsync("generics.changeButtonTable", id, showText, hideText);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Information view model
        /// </summary>
        public MyMetricsVm? Model { get; set; }
        protected override async Task OnInitializedAsync()
        {
            try
            {
                var serverModel = await Http!.GetFromJsonAsync<MyMetricsVm>("api/MyMetrics");
                // A null response becomes an empty model, so Model is never null after a
                // successful call.
                Model = serverModel ?? new MyMetricsVm();
                if (Model != null 
                        && Model.MonthsList.IsUseful()
                        && Model.MonthsList.Count > 0)
                {
                    // Values and labels are both reversed, so their indices stay aligned; server
                    // order Mar, Feb, Jan becomes Jan, Feb, Mar.
                    var days = Model.MonthsList.Select(d => d.Days).Reverse().ToList();
                    List<List<string>> myList = new List<List<string>>();
                    var reverse = Model.MonthsList.AsEnumerable().Reverse();
                    foreach (MetricMonthDto metric in reverse)
                    {
                        // Each label has two parts, year then short month name, with an empty
                        // string when the name is missing.
                        myList.Add(new List<string>{$"{metric.Year}", metric.ShortMonthName ?? "" });
                    }
                    var title = Localizer?["Average Duration in Days of Tasks in My Tasks"];
                    _config = new AreaChart(days, myList, title!);

                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Navigates to the token-acquisition flow instead of rendering without data.
                exception.Redirect();
            }
        }
    }
}
