/*
 * Lets a user pick up to ten files, uploads each one with an allowed extension and a non-zero size
 * to /api/file as multipart form data, and keeps the uploaded entries in a FileValueManager whose
 * string form becomes the control's ValueString. On initialization an existing stored value is
 * parsed back into that manager, and its entries are marked as neither new nor to be deleted. The
 * render tree draws a hidden InputFile, a button that clicks it through inline script, and one
 * MMFileItemUpload per entry. Each entry's callbacks either download the file from
 * /api/file/{context}/{index}/{key} or toggle its deletion flag. Script code reaches the component
 * through a DotNetObjectReference registered after the first render, and calls the JSInvokable
 * methods to set the value or drop entries.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using SharedUI.Exceptions;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using System.IO;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMFileControl : MMBaseControl
    {

        /// <summary>
        /// True while an upload batch runs in OnChange; the container is given this OR
        /// Control.IsLoading, so the loading state shows during uploads as well as during outside
        /// loads.
        /// </summary>
        private bool _isLoading = false;

        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }

        /// <summary>
        /// Set by casting BControl in OnInitializedAsync and null until then; BuildRenderTree draws
        /// a loading placeholder while it is null.
        /// </summary>
        public Metis.Domain.Common.Controls.FileControl Control { get; set; }

        private InputFile InputFileControl;

        /// <summary>
        /// IsAlloedExtension matches a lower-cased Path.GetExtension result against these entries,
        /// so they need the leading dot and lower case to match, e.g. ".pdf".
        /// </summary>
        public List<string> AllowedExtensions;

        /// <summary>
        /// Source node oid read from the stored value in LoadContextValue and used as the first
        /// path segment of download URLs; it stays 0 when no stored value was loaded.
        /// </summary>
        private int FileContextOid { get; set; }

        // accepted extensions, ex .pdf,.docx
        public string AllowedExtensionsString { get; set; }



        // classes for invalid/valid
        private string Invalid;
        /// <summary>
        /// Built by BuildStyle as FormClass, with Invalid appended when the control is required and
        /// fails validation; used on both the hidden input and the visible wrapper.
        /// </summary>
        private string CssClass;
        private string FormClass;

        // only the reference to the file names to upload
        List<string> files = new List<string>();

        // variable with contains the all infos about de files uploading and valueString manager
        private FileValueManager fileValueManager = new FileValueManager();

        /// <summary>
        /// Given to the script helper after the first render, so script can call SetVal,
        /// FileChangeRemove and the other JSInvokable methods on this instance.
        /// </summary>
        public DotNetObjectReference<MMFileControl> RefControl;


        protected override async Task OnInitializedAsync()
        {

            await base.OnInitializedAsync();

            // This cast must come before LoadContextValue and BuildStyle, which read Control and
            // do nothing while it is null.
            Control = (FileControl)this.BControl;

            await LoadContextValue();

            FormClass = "form-control form-control-lg mm-file-upload mm-input-file ";

            // The spaces around the class name keep it a separate class token when it is appended
            // to FormClass.
            Invalid = " mm-is-invalid ";

            BuildStyle();

            AllowedExtensions = Control?.AllowedExtensions;
            // Example: [".pdf", ".docx"] becomes ".pdf,.docx", which is used as the input's accept
            // attribute and inside the extension warning.
            AllowedExtensionsString = string.Join(",", AllowedExtensions?.Select(x => x.ToString()).ToArray());

            // A control that observes another control stays unloaded until LoadControlValueAsync
            // runs for it; any other control counts as loaded at once.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);

        }

        /// <summary>
        /// LoadControlValueAsync, used for cascades or triggers for default values
        /// </summary>
        /// <param name="triggerValue"></param>
        /// <returns></returns>
        protected override async Task LoadControlValueAsync(Object triggerValue, bool isSearch = false)
        {

            await base.LoadControlValueAsync(triggerValue, isSearch);
            // Marks the control loaded once the base has applied the cascade or trigger value,
            // which releases observers held back in OnInitializedAsync.
            Control.Loaded = true;
        }
        /// <summary>
        /// Rebuilds the file list from the stored value string when there is one, and re-serializes
        /// ValueString from the manager so it matches what is shown. With no stored value, the
        /// manager keeps its empty default.
        /// </summary>
        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue != null)
            {
                if (Control?.ControlValue.item != null)
                {
                    if (!string.IsNullOrEmpty(Control?.ControlValue.item?.value))
                    {
                        fileValueManager = FileValueManager.GetItem(Control?.ControlValue.item?.value);
                        // Entries coming from storage are already saved, so their new and delete
                        // flags are cleared.
                        foreach (FileValueInfo fvi in fileValueManager.Files)
                        {
                            fvi.IsNew = false;
                            fvi.ToBeDelete = false;
                        }

                        FileContextOid = Control.ControlValue.item.sourceNodeOid;
                        Control.ValueString = fileValueManager.ToString();

                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Process for saving the control when the valueString is changed
        /// </summary>
        protected override void AutoSaveControl()
        {

            // The list is serialized before notifying and saving, so listeners and the base save
            // see the same value.
            Control.ValueString = fileValueManager.ToString();


            Control.NotifyValueChanged();
            base.AutoSaveControl();
            StateHasChanged();
        }

        /// <summary>
        /// OnBlur, executed when a Mm prefix control lost focus
        /// </summary>
        /// <param name="args"></param>
        protected override void OnBlur(FocusEventArgs args)
        {
            if (Control == null)
                return;

            // Only required controls react to blur: the style is refreshed, and the value is saved
            // only when validation passes. Optional controls are not saved here.
            if (Control.IsRequired())
            {
                BuildStyle();
                if (Control.IsValid())
                    AutoSaveControl();
            }
        }


        /// <summary>
        /// For css stuff and validation stuff, this is the first function after OnParametersSet in the RenderLifeCycle in Blazor
        /// </summary>
        /// <returns></returns>
        protected override Task InitValidation()
        {
            // On the first pass a required control gets the plain style and is treated as valid,
            // so an empty field is not flagged before the user acts. Later passes re-validate only
            // when a value exists but the control is still marked invalid.
            if (BControl.IsRequired())
            {
                if (_first)
                {
                    CssClass = FormClass;
                    Control.IsValidControl = true;
                    _first = !_first;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Control.ValueString) && !Control.IsValidControl)
                    {
                        Control.IsValid();
                        BuildStyle();
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Open the computer explorer to chose the files
        /// </summary>
        private void OnClick()
        {
            // Script call that is not awaited; it passes the client id of the hidden input element
            // so the file picker opens for that element.
            JS?.InvokeVoidAsync("inputFileOnClick", Control?.ClientId);
        }

        /// <summary>
        /// We need to make sure the files are valid
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        bool IsAlloedExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            { return false; }

            // A file without an extension is rejected above. Example: "Report.PDF" gives ".PDF",
            // which is lowered to ".pdf" and accepted if the list holds ".pdf".
            return AllowedExtensions.Contains(extension.ToLower());
        }


        /// <summary>
        /// After the files were selected, we need to send the files to the backend, and process the files using the FileValueInfo
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private async Task OnChange(InputFileChangeEventArgs e)
        {
            if (Control == null)
                return;

            // Set before the first await so the loading state covers the whole batch; each branch
            // below clears it again.
            _isLoading = true;

            // get the files selected by the browser, max is 10 files selected
            IReadOnlyList<IBrowserFile> selectedFiles;
            try
            {
                // GetMultipleFiles throws InvalidOperationException when more than 10 files are
                // picked; the catch shows its message as a warning and uploads nothing.
                selectedFiles = e.GetMultipleFiles(10);
            }
            catch (InvalidOperationException ex)
            {
                ToastService.ShowWarning(ex.Message);
                _isLoading = false;
                StateHasChanged();
                return;
            }

            //files with 0 length, invalid
            List<IBrowserFile> invalidSizeFiles = new List<IBrowserFile>();

            //gets the summary length of all files
            var summaryLength = selectedFiles.Sum(sf => sf.Size);


            // The total size of the batch is checked before anything is sent. The comparison is
            // strict, so a total exactly equal to MaxLengthFile is rejected; zero-size files add
            // nothing to the sum.
            if (summaryLength < Control.MaxLengthFile)
            {

                try
                {

                    // We load each file here
                    foreach (var file in selectedFiles)
                    {

                        string extension = Path.GetExtension(file.Name);

                        // Empty files are not uploaded; they are collected and reported together
                        // in the finally block.
                        if (file.Size == 0)
                        {
                            invalidSizeFiles.Add(file);
                        }
                        else if (IsAlloedExtension(extension))
                        {
                            // Each accepted file clears the validation message, so a rejected file
                            // later in the same batch sets it again.
                            Control.SetValidation(true, "");
                            BuildStyle();

                            // we create the file here so with the Backend can read it
                            MultipartFormDataContent content = new MultipartFormDataContent();

                            // we get the file info and set them in the file value manager class
                            FileValueInfo fvi = new FileValueInfo(file.Name, file.Size, file.ContentType, isNew: true);

                            // Here we read each file, append it to the content
                            var stream = file.OpenReadStream(file.Size);
                            // The stream above is opened with the file's own size as its limit, so
                            // files larger than the default read limit of the browser file stream
                            // can still be read.
                            var fileContent = new StreamContent(stream);
                            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.ContentType);
                            // One POST is made per file, not per batch; each request carries the
                            // file under the field name "files" and the storage path below.
                            content.Add(fileContent, "files", file.Name);

                            // we tell the backend the storepath to save
                            var storePath = new StringContent(fvi.StorePath + @"/" + fvi.StoreName, System.Text.Encoding.Unicode);
                            // The storage path is the new entry's StorePath and StoreName joined
                            // by a slash, sent as UTF-16 text.
                            content.Add(storePath, "storeFullName");

                            // send to the backend the components needed to add them to the database
                            var response = await HttpClient.PostAsync("/api/file", content);

                            // Only files the backend accepted are added to the list; a failed
                            // response is dropped without any message.
                            if (response.IsSuccessStatusCode)
                            {
                                // add to the control
                                fvi.IsNew = true;
                                fileValueManager.Add(fvi);
                            }
                        }
                        else
                        {
                            string message = string.Format(Localizer["AllowedExtensionsFile"], AllowedExtensionsString);
                            Control.SetValidation(false, message);
                            ToastService.ShowWarning(message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the loop, so files after the failing one are not uploaded;
                    // files already added stay in the list and are saved below.
                    Console.Write("{0}", ex.Message);
                    _isLoading = false;
                }
                finally
                {
                    // Validation runs again after the loop, and its result is then replaced by the
                    // empty-files message if any empty files were found.
                    Control.IsValid();

                    if (invalidSizeFiles.Count > 0)
                    {
                        // Example: empty files a.txt and b.txt give "a.txt, b.txt", which is
                        // inserted into the FilesNames text.
                        string filesNames = string.Join(", ", invalidSizeFiles.Select(f =>  f.Name.ToString()).ToArray());
                        string msg = string.Format(Localizer["FilesNames"], filesNames);
                        Control.SetValidation(false, msg);
                        _isLoading = false;
                    }
                }
                // The list is serialized and saved even when some files were rejected, so the
                // saved value holds every file uploaded so far.
                Control.ValueString = fileValueManager.ToString();
                // Unlike the AutoSaveControl override above, this saves through the base first and
                // notifies afterwards.
                base.AutoSaveControl();
                Control.NotifyValueChanged();
                _isLoading = false;
            }
            else
            {
                // Converts the byte limit to whole megabytes with integer division. Example:
                // 10485760 gives 10, and a limit under 1048576 bytes shows as 0.
                long fSize = (Control.MaxLengthFile / 1024) / 1024;
                string sizeMessage = string.Format(Localizer["FilesSize"], fSize);

                Control.SetValidation(false, sizeMessage);
                ToastService.ShowWarning(sizeMessage);

                _isLoading = false;
            }

            StateHasChanged();

        }


        /// <summary>
        /// download event like an a HTML tag, set in the render tree, download on click
        /// </summary>
        /// <param name="i"></param>
        private async Task OnSelectFile(int i)
        {

            // The download name comes from the local list while the content is fetched by index,
            // so local and stored order must agree.
            var file = fileValueManager[i];
            var url = $"/api/file/{FileContextOid}/{i}/{Control.AttributeKey}";
            var response = await HttpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                Stream res = await response.Content.ReadAsStreamAsync();

                // The stream reference is disposed when the method returns, after the awaited
                // script call has finished.
                using var streamRef = new DotNetStreamReference(res);

                await JS.InvokeVoidAsync("downloadFileFromStream", file.FileName, streamRef);
            }
        }

        /// <summary>
        /// Toggles the entry's deletion flag instead of removing it, so a second click restores the
        /// file. The entry stays in the list and is re-serialized; the save goes through the base
        /// without NotifyValueChanged.
        /// </summary>
        private void OnRemoveFile(int i)
        {
            try
            {

                FileValueInfo? file = fileValueManager.Files[i];

                file.ToBeDelete = !file.ToBeDelete;

                Control.ValueString = "";

                Control.ValueString = fileValueManager.Files.Count == 0 ? "" : fileValueManager.ToString();

                base.AutoSaveControl();

            }
            catch (Exception) { }
        }


        /// <summary>
        /// To set the control style sheet 
        /// </summary>
        private void BuildStyle()
        {

            if (Control == null)
                return;

            // Resetting to FormClass on each call keeps the invalid class from being appended
            // twice; optional controls never get it.
            CssClass = FormClass;
            if (Control.IsRequired())
            {
                CssClass += Control.IsValid() ? "" : Invalid;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Registers this instance with the script helper under the control's client id and
                // prefix, then runs the first validation now that the element exists.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        #region JsInvokbles


        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {


            // A null value leaves the file list and ReadOnlyValue untouched and skips the base
            // call as well.
            if (value is null)
            {
                return;
            }


            // A useful value replaces the whole file list with one parsed from it and becomes the
            // read-only text; any other value is only passed to the base.
            if (value.IsUseful()) {

                fileValueManager = FileValueManager.GetItem(value.ToString());
                Control.ReadOnlyValue = value.ToString();
                StateHasChanged();
            }

            await base.SetVal(value);
        }

        [JSInvokable("ControlStateHasChange")]
        public void ControlStateHasChange() => StateHasChanged();


        [JSInvokable("FileChangeSaveStatusFalse")]
        public void FileChangeSaveStatusFalse(int index)
        {

            // Clears the new flag of the entry at this index; ValueString is not re-serialized
            // here.
            fileValueManager[index].IsNew = false;
        }

        [JSInvokable("FileChangeRemove")]
        public void FileChangeRemove(int index)
        {

            // Removes the entry found by index and updates ValueString, but does not save or
            // re-render.
            FileValueInfo? i = fileValueManager[index];

            if (i != null)
            {
                fileValueManager.Files.Remove(i);
            }

            Control.ValueString = fileValueManager.Files.Count > 0 ? fileValueManager.ToString() : string.Empty;

        }

        /// <summary>
        /// FileRemove, called from JS to remove a file from the control
        /// </summary>
        /// <param name="fi"></param>
        [JSInvokable("FileRemove")]
        public void FileRemove(FileValueInfo fi)
        {

            if (fileValueManager.Files.Count > 0)
            {
                // List.Remove matches by Equals, so a FileValueInfo deserialized from script
                // removes an entry only if that type's equality matches it.
                fileValueManager.Files.Remove(fi);
            }


            Control.ValueString = fileValueManager.Files.Count > 0 ? fileValueManager.ToString() : string.Empty;
        }


        #endregion

        /// <summary>
        /// This value will show in Debug Mode, usually is a text with the ControlValue or ValueString values
        /// </summary>
        /// <returns></returns>
        protected override string GetValueForDebug()
        {
            // Shows only the localized label, with no value after it.
            return $"<strong>{Localizer["Value"]} :</strong> |";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            if (Control == null)
            {
                builder.OpenComponent<MMControlLoading>(0);
                builder.CloseComponent();
                return;
            }

            // Read-only mode hides the editor and shows the AttributeManagement block instead; the
            // two divs toggle d-none in opposite directions.
            string readOnlyClass = IsReadOnly() ? "d-none" : "";
            string loadingClass = Control.IsLoading ? "d-none" : "";

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", readOnlyClass + " " + loadingClass);
            builder.OpenComponent<MMControlContainer>(3);
            builder.AddAttribute(4, "InputControl", Control);
            builder.AddAttribute(5, "IsLoading", Control.IsLoading || _isLoading);
            builder.AddAttribute(6, "MethodControl", (RenderFragment)BuildMethodControl);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(9, "class", IsReadOnly() ? "" : "d-none");
            builder.OpenComponent<AttributeManagement>(10);
            builder.AddAttribute(11, "Control", Control);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The file input, the upload button and the list of the uploaded files
        /// </summary>
        /// <param name="builder"></param>
        private void BuildMethodControl(RenderTreeBuilder builder)
        {
            // The real file input is hidden. The visible button below clicks it by element id
            // through inline script, and the input's OnChange starts the upload.
            builder.OpenComponent<InputFile>(0);
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "id", Control?.ClientId);
            builder.AddAttribute(3, "multiple", true);
            builder.AddAttribute(4, "name", Control?.DisplayName);
            builder.AddAttribute(5, "accept", AllowedExtensionsString);
            builder.AddAttribute(6, "style", Control?.Style);
            builder.AddAttribute(7, "hidden", true);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddAttribute(9, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
            builder.AddComponentReferenceCapture(10, value => InputFileControl = (InputFile)value);
            builder.CloseComponent();

            string selectedText = files.Count > 0
                ? files.Count.ToString() + " " + Localizer["file(s) selected"].Value
                : Localizer["No files selected"].Value;
            string selectedLabel = files.Count > 0
                ? files.Count.ToString() + " " + Localizer[" file(s) selected"].Value
                : Localizer["No files selected"].Value;

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", CssClass);
            builder.AddAttribute(13, "style", Control?.Style + "; padding-bottom:50px;");

            builder.OpenElement(14, "button");
            // The button points to the hint element only when the control has hint text; otherwise
            // an empty attribute is written.
            builder.AddAttribute(15, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
            builder.AddAttribute(16, "aria-label", Control.DisplayName + " " + Localizer["Upload files"].Value + " " + selectedLabel);
            builder.AddAttribute(17, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddAttribute(18, "class", "file-selector-button");
            builder.AddAttribute(19, "onClick", "document.getElementById('" + Control?.ClientId + "').click();");
            builder.AddContent(20, Localizer["Upload files"].Value);
            builder.CloseElement();

            builder.OpenElement(21, "label");
            builder.AddAttribute(22, "style", "font-weight: normal;");
            builder.AddAttribute(23, "class", "mm-file-selected-text");
            builder.AddContent(24, selectedText);
            builder.CloseElement();

            builder.CloseElement();

            // The list is drawn only when there are entries. Each item gets its index, which
            // OnSelectFile and OnRemoveFile use to address both the local list and the server.
            if (fileValueManager.Files.Count > 0)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "mm-file-upload mt-3");
                builder.AddAttribute(27, "style", "background-color: white;");

                builder.OpenElement(28, "ol");
                builder.AddAttribute(29, "role", "list");
                builder.AddAttribute(30, "style", "list-style-type: none;");
                builder.AddAttribute(31, "class", "ml-3");

                for (int i = 0; i < fileValueManager.Files.Count; i++)
                {
                    FileValueInfo fileInfo = fileValueManager.Files[i];
                    string deleteText = fileInfo.ToBeDelete ? Localizer["This file will be deleted once you click the save button."].Value : "";
                    // Example: the second of three files, marked for deletion, reads "b.pdf 2 of
                    // 3" followed by the localized deletion notice.
                    string description = $"{fileInfo.FileName} {i + 1} of {fileValueManager.Files.Count} {deleteText}";

                    builder.OpenElement(32, "li");
                    builder.AddAttribute(33, "style", "border-top: 3px solid #bbb;");
                    builder.OpenComponent<SharedUI.Shared.Methods.Controls.Common.MMFileItemUpload>(34);
                    builder.AddAttribute(35, "Index", i);
                    builder.AddAttribute(36, "File", fileInfo);
                    builder.AddAttribute(37, "Description", description);
                    builder.AddAttribute(38, "OnSelectFile", EventCallback.Factory.Create<int>(this, OnSelectFile));
                    builder.AddAttribute(39, "OnRemoveFile", EventCallback.Factory.Create<int>(this, OnRemoveFile));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }

    }
}
