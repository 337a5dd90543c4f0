/*
 * Auto-saves a method form's control values and grids to browser local storage so unsaved input
 * can be recovered later. Each entry's key is the Base64 user name, the method Oid and a context
 * identity joined by underscores. The value is a JSON list of `JsonControl`, one per control key.
 * The save handlers read that list, update or remove one entry, and write it back. The recover
 * methods return null when the list is absent or empty, and `CleanPreloadedData` deletes the
 * entry. `Model` must be set before a save handler or `HasPreloadedData` runs, because they read
 * its Oid and view mode.
 */
using AnyClone;
using Blazored.LocalStorage;
using Metis.Domain;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Definitions;
using Metis.Domain.FormulaEngine;
using Metis.Domain.Grid;
using SharedUI.Shared.Methods.Controls;
using Metis.WebUI.Shared.Method;
using Metis.WebUI.Shared.Grid;
using Metis.Domain.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Metis.WebUI.Shared.Authentication;
using Metis.Domain.Enums;
using System.Text;
using System.Threading;
using Microsoft.JSInterop;

namespace SharedUI.Shared;

public class MLocalStorage
    {
        /// <summary>
        /// Stays null when the single-argument constructor is used. `LoadUserNameAsync` then does
        /// nothing, and keys have nothing before their first underscore.
        /// </summary>
        private AuthenticationStateProvider _authStateProvider;
        /// <summary>
        /// Computed once and reused in every later key. It remains null, and is retried on each
        /// call, while no user name is available.
        /// </summary>
        private string? _userNameB64 = null;

        /// <summary>
        /// The semaphore is static, so the control-value handler's read-modify-write is serialized
        /// across every instance, not just this one.
        /// </summary>
        private static readonly SemaphoreSlim _controlSaveLock = new SemaphoreSlim(1, 1);

        public bool Enabled { get; set; }
        public MethodVM Model { get; set; }

        /// <summary>
        /// A save happens only when this flag, `Enabled` and a non-read-only `Model.ViewMode` all
        /// allow it.
        /// </summary>
        public bool AutoSaveEnabled { get; set; } = true;

        public MMMethodControlsManager MethodRazor { get; set; } = null;
        public MLocalStorage(ILocalStorageService ls)
        {
            _localStorage = ls;
        }
        public MLocalStorage(ILocalStorageService ls, AuthenticationStateProvider authStateProvider)
        {
            _localStorage = ls;
            _authStateProvider = authStateProvider;
        }
        private ILocalStorageService _localStorage { get; set; }

        /// <summary>
        /// Only the `Controls` list is serialized to storage, not this wrapper.
        /// </summary>
        public class AutoSavedMethod
        {
            public List<JsonControl> Controls { get; set; } = new List<JsonControl>();
        }
        /// <summary>
        /// `Control` holds the control key as a string. Value controls fill `ValueString`, and grid
        /// entries fill `Grid`.
        /// </summary>
        public class JsonControl
        {
            public string Control { get; set; }
            public string?ValueString { get; set; }
            public MetisGridVm Grid { get; set; }
        }

        /// <summary>
        /// Encodes the authenticated name as UTF-8 Base64; for example, "abc" becomes "YWJj". The
        /// result goes into storage keys in place of the raw name.
        /// </summary>
        public async Task LoadUserNameAsync()
        {
            if (_userNameB64 == null && _authStateProvider != null)
            {
                AuthenticationState authState = await _authStateProvider.GetAuthenticationStateAsync();

                if (authState != null)
                {
                    string userName = authState?.User?.Identity?.Name ?? null;

                    if (userName != null)
                    {
                        _userNameB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                    }
                }
            }
        }

        /// <summary>
        /// Because this is `async void`, callers cannot await the save or catch its exceptions. The
        /// static lock keeps overlapping calls from interleaving.
        /// </summary>
        public async void AutoSaveHandler(string contextIdentity, BaseControl bcontrol)
        {
            // `Model` is read before any enabled check, so it must be non-null even when auto-save
            // is off.
            var methodOID = Model.Oid.ToString();
            if (!this.AutoSaveEnabled)
            { return; }

            if (Model.ViewMode == MethodViewMode.ReadOnly)
                return;

            if (!this.Enabled)
            { return; }

           
            // The lock is taken only after the early returns, and the `finally` block releases it
            // even if storage access or JSON parsing throws.
            await _controlSaveLock.WaitAsync();
            try
            {
            await LoadUserNameAsync();

            AutoSavedMethod MethodToSave = new AutoSavedMethod();

            // Read, change, write: control saves run one at a time, so none of their changes is
            // lost.
            var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (metodojson != null)
            {
                List<JsonControl> savedcontrols = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonControl>>(metodojson);
                MethodToSave.Controls = savedcontrols;
                // Entries match on the key string. An existing entry keeps its other fields and
                // gets only a new `ValueString`.
                var indexControl = MethodToSave?.Controls?.FindIndex(c => c.Control == bcontrol.Key.ToString());

                if (indexControl > -1)
                { MethodToSave.Controls[indexControl.Value].ValueString = bcontrol.GetStoreData(); }
                else
                { MethodToSave.Controls.Add(new JsonControl() { Control = bcontrol.Key.ToString(), ValueString = bcontrol.GetStoreData() }); }
            }
            else
            { MethodToSave.Controls.Add(new JsonControl() { Control = bcontrol.Key.ToString(), ValueString = bcontrol.GetStoreData() }); }

            var jsonControls = Newtonsoft.Json.JsonConvert.SerializeObject(MethodToSave.Controls);
            await _localStorage.SetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}", jsonControls);
            }
            finally
            {
                _controlSaveLock.Release();
            }
        }

        /// <summary>
        /// Unlike the control-value handler, this overload returns a `Task` and does not take
        /// `_controlSaveLock`.
        /// </summary>
        public async Task AutoSaveHandler(string contextIdentity, MetisGridVm grid, string metisGridKey)
        {
            // Emptiness is taken from the grid as passed in, before cloning.
            bool isEmptyGrid = grid.Rows.Count < 1 ? true : false;
            var methodOID = Model.Oid.ToString();
            if (!this.AutoSaveEnabled)
            { return; }

            if(Model.ViewMode == MethodViewMode.ReadOnly)
                return;

            if (!this.Enabled)
            { return; }

            await LoadUserNameAsync();

            // The percentage conversion below writes to this clone and sets its recovery flag.
            MetisGridVm GridToSave = grid.Clone();

            GridToSave.IsRecoveryGrid = true;

            // Rows are scanned only when at least one column has the `Percentage` data type.
            int hasPercentage = GridToSave.Columns.FindIndex(c => c.DataType == DataType.Percentage);
            if (hasPercentage != -1)
            {
                //convertir los porcentajes a su valor interno para su recuperación
                for (int r = 0; r < GridToSave.Rows.Count; r++)
                {
                    for (int i = 0; i < GridToSave.Rows[r].Attributes.Count; i++)
                    {
                        // Attributes whose key matches no column give null and are left unchanged.
                        MetisColumn ownerCol = GridToSave.Columns.Find(c => c.Key == GridToSave.Rows[r].Attributes[i].Key);
                        if (ownerCol != null && ownerCol.DataType == DataType.Percentage)
                        {
                            if (GridToSave.Rows[r].Attributes[i].Value != GridToSave.Rows[r].Attributes[i].EditedValue)
                            {
                                //porcentaje modificado
                                double theEditedValue = 0;
                                // Only percentages whose `EditedValue` differs from `Value` are
                                // divided: by 10000 on rows added as new, by 100 otherwise. For
                                // example, 25 on an existing row becomes 0.25, and 2500 on a new
                                // row becomes 0.25. The string is parsed with the current
                                // culture's number format.
                                if (GridToSave.Rows[r].AddedAsNew)
                                {
                                    // de 0.00 a 100.00000
                                    theEditedValue = Convert.ToDouble(GridToSave.Rows[r].Attributes[i].EditedValue.ToString()) / 10000.0;
                                }
                                else
                                {
                                    // de 0.00 a 100.00
                                    theEditedValue = Convert.ToDouble(GridToSave.Rows[r].Attributes[i].EditedValue.ToString()) / 100.0;
                                }
                                GridToSave.Rows[r].Attributes[i].EditedValue = theEditedValue;
                            }
                        }
                    }
                }
            }

            MetisGridVm SerializedGrid = GridToSave;
            AutoSavedMethod MethodToSave = new AutoSavedMethod();
            var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (metodojson != null)
            {
                List<JsonControl> savedcontrols = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonControl>>(metodojson);
                MethodToSave.Controls = savedcontrols;
                // The outcome depends on whether the key is already stored and whether the grid is
                // empty: stored and empty removes the entry, stored and non-empty replaces its
                // grid, not stored and non-empty adds it, and not stored and empty changes
                // nothing.
                int indexControl = MethodToSave.Controls.FindIndex(c => c.Control == metisGridKey);

                if (indexControl > -1)
                {
                    if (isEmptyGrid)
                    { MethodToSave.Controls.Remove(MethodToSave.Controls[indexControl]); }//borrar de la recuperación si el grid queda vacio.
                    else
                    { MethodToSave.Controls[indexControl].Grid = SerializedGrid; } //aun quedan filas guardo cambios
                }
                else
                {
                    if(!isEmptyGrid)
                    MethodToSave.Controls.Add(new JsonControl() { Control = metisGridKey, Grid = SerializedGrid }); //el control no esta en la cache y no esta vacio lo añado
                }
            }
            else
            {
                if (!isEmptyGrid)
                    MethodToSave.Controls.Add(new JsonControl() { Control = metisGridKey, Grid = SerializedGrid });
            }

            // The list is written even when it ends up empty. The recover methods treat a stored
            // empty list the same as a missing one.
            var jsonControls = Newtonsoft.Json.JsonConvert.SerializeObject(MethodToSave.Controls);
            await _localStorage.SetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}", jsonControls);
        }

        /// <summary>
        /// Also `async void`, so callers cannot know when the removal has finished.
        /// </summary>
        public async void CleanPreloadedData(string methodOID, string contextIdentity)
        {
            await LoadUserNameAsync();
            await _localStorage.RemoveItemAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");
        }

        /// <summary>
        /// Both a missing entry and an empty list return null, so callers only need to test for
        /// null.
        /// </summary>
        public async Task<AutoSavedMethod> RecoverPreloadedData(string methodOID, string contextIdentity)
        {
            await LoadUserNameAsync();
            AutoSavedMethod MethodToSave = new AutoSavedMethod();

            var metodojson = await _localStorage.GetItemAsStringAsync($"{_userNameB64}_{methodOID}_{contextIdentity}");

            if (metodojson != null)
            {
                List<JsonControl> savedcontrols = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonControl>>(metodojson);
                MethodToSave.Controls = savedcontrols;
                if (MethodToSave.Controls != null && MethodToSave.Controls.Count > 0)
                {
                    return MethodToSave;
                }
                else
                { return null; }
            }
            else
            { return null; }
        }

        public async Task<AutoSavedMethod> RecoverPreloadedData(string LocalStorageKey)
        {
            // The key is used exactly as given here, so loading the user name has no effect on
            // which entry is read.
            await LoadUserNameAsync();

            AutoSavedMethod MethodToSave = new AutoSavedMethod();
            var metodojson = await _localStorage.GetItemAsStringAsync(LocalStorageKey);
            if (metodojson != null)
            {
                List<JsonControl> savedcontrols = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonControl>>(metodojson);
                MethodToSave.Controls = savedcontrols;

                if (MethodToSave.Controls != null && MethodToSave.Controls.Count > 0)
                {
                    return MethodToSave;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false when auto-save is off or the model is read-only, without checking
        /// `Enabled`. Otherwise it reports whether the stored list has at least one entry.
        /// </summary>
        public async Task<bool> HasPreloadedData(string methodOID, string contextIdentity)
        {
            if (!this.AutoSaveEnabled)
            {
                return false;
            }

            if (Model.ViewMode == MethodViewMode.ReadOnly)
                return false;

            await LoadUserNameAsync();
            var method = await RecoverPreloadedData($"{_userNameB64}_{methodOID}_{contextIdentity}");
            if (method != null)
            {
                if (method.Controls.Count > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
