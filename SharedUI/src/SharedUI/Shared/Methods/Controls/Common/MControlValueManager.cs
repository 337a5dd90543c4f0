/*
 * Fetches a single control's value and a grid's data from two HTTP endpoints through the injected
 * wrapper, building each URL-encoded query string from the shared `_datosQuery` dictionary. Each
 * public method builds its query, awaits the wrapper's `Get`, and keeps its freshly constructed
 * default object unless a non-null, non-error response arrives. Any exception is written to the
 * console and swallowed, so callers always receive an object rather than an exception. Both query
 * builders leave out entries whose value, lowercased, is in `_defaults`; a null value counts as
 * `""` and is also left out.
 */
using System.Threading.Tasks;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using SharedUI.Repositories;
using Newtonsoft.Json;
using System;
using Metis.Domain.Grid;

namespace SharedUI.Shared.Methods.Controls.Common
{
    /// <summary>
    /// Builds query strings and fetches control values and grid data. One dictionary is reused
    /// across calls; the grid query clears it before setting its own keys.
    /// </summary>
    public class MControlValueManager
    {
        private IHttpWrapper _repository { get; set; }
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();
        /// <summary>
        /// Values compared after lowercasing, so "False", "FALSE" and "false" are all dropped from
        /// a query, as is an id of 0 rendered as "0".
        /// </summary>
        private readonly List<string> _defaults = new List<string>() { "false", "", "0" }; 

        public MControlValueManager(IHttpWrapper repository)
        {
            _repository = repository;
        }
        /// <summary>
        /// Returns a new empty `MControlValue` when the response is null, reports `Error`, or the
        /// call throws; otherwise returns the server's value.
        /// </summary>
        public async Task<Metis.WebUI.Shared.Common.MControlValue> GetControlValue(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
        {
            Metis.WebUI.Shared.Common.MControlValue ControlValue = new Metis.WebUI.Shared.Common.MControlValue();
            
            // Overwrites all five keys it uses, so leftovers from an earlier grid query cannot
            // leak into this one.
            string query = GetQuery(methodOid, controlOid, filter, contextXPath,contextIdentity);
            try
            {
                var response = await _repository.Get<Metis.WebUI.Shared.Common.MControlValue>($"api/method/controlvalue?{query}");
                if (response is not null)
                {
                    if (!response.Error)
                    {
                        ControlValue = response.Response;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exeption: " + ex?.ToString());
            }

            return ControlValue;
        }
        private string GetQuery(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
        {
			string retorno = filter;

            _datosQuery ??= new Dictionary<string, string>();
            
            _datosQuery["methodOid"] = methodOid.ToString();
            _datosQuery["controlOid"] = controlOid.ToString();
            _datosQuery["contextXpath"] = contextXPath;
            _datosQuery["contextIdentity"] = contextIdentity;
            _datosQuery["filter"] = retorno;
            
            // Example: methodOid 5, controlOid 0, contextXPath "a/b", contextIdentity null and
            // filter "x" give the pairs methodOid=5, contextXpath=a%2fb and filter=x, joined by
            // "&"; controlOid and contextIdentity are dropped as defaults.
            return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value?.ToLower() ?? "")).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
        }
        /// <summary>
        /// Same fallback rules as `GetControlValue`, but the response is fetched untyped and parsed
        /// into a `BrabeniaGridVm` afterwards.
        /// </summary>
        public async Task<BrabeniaGridVm> GetGridControlValue(int methodOid, int controlOid, string contextIdentity)
        {
            BrabeniaGridVm brabeniaGrid = new BrabeniaGridVm();
            string query = GetBrabeniaGridQuery(methodOid, controlOid,contextIdentity);
            try
            {
                var response = await _repository.Get<object>($"api/grid/values?{query}");
                
                if (response is not null)
                {
                    if (!response.Error)
                    {
                        // The untyped response is turned back into text and parsed; a null
                        // `Response` or invalid JSON throws here, and the catch returns the empty
                        // grid instead.
                        brabeniaGrid = JsonConvert.DeserializeObject<BrabeniaGridVm>(response.Response.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exeption: " + ex?.ToString());
            }
		
			return brabeniaGrid;
        }
        private string GetBrabeniaGridQuery(int methodOid, int controlOid, string contextIdentity)
        {
            _datosQuery ??= new Dictionary<string, string>();
            // Without this `Clear`, the contextXpath and filter left by a previous `GetQuery` call
            // would be sent with the grid request.
            _datosQuery.Clear();

            _datosQuery["methodOid"] = methodOid.ToString();
            _datosQuery["controlOid"] = controlOid.ToString();
            _datosQuery["contextIdentity"] = contextIdentity;

            return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value?.ToLower() ?? "")).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
        }
    }
}
