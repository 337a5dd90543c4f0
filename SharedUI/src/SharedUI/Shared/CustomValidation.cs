/*
 * A form component that needs an `EditContext` cascaded from an enclosing `EditForm`, and keeps
 * its own `ValidationMessageStore` on it. Callers push errors keyed by field name through
 * `DisplayErrors` and remove them with `ClearErrors`. The store clears itself whenever validation
 * is requested, and for a single field whenever that field changes.
 */
using global::Metis.Domain.Common;
using global::Metis.WebUI.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace SharedUI.Shared;

    public class CustomValidation : ComponentBase
    {
        [CascadingParameter]
        private EditContext? CurrentEditContext { get; set; } = null;

        private ValidationMessageStore? _messageStore;

        protected override void OnInitialized()
        {
            if (CurrentEditContext == null)
            {
                throw new InvalidOperationException(
                    $"{nameof(CustomValidation)} requires a cascading " +
                    $"parameter of type {nameof(EditContext)}. For example, you can use {nameof(CustomValidation)} " +
                    $"inside an {nameof(EditForm)}.");
            }

            // The store is bound to this edit context, so its messages show up in that form's
            // validation summary and messages.
            _messageStore = new(CurrentEditContext);

            CurrentEditContext.OnValidationRequested += (s, e) => _messageStore!.Clear();
            // Only the edited field's messages are removed; errors on other fields stay until the
            // next validation request.
            CurrentEditContext.OnFieldChanged += (s, e) => _messageStore!.Clear(e.FieldIdentifier);
        }

        public void DisplayErrors(IDictionary<string, string[]> errors)
        {
            foreach (var err in errors)
            {
                // `Field` pairs the key with the edit context's model, so a key "Name" targets the
                // model's Name property. A key that repeats across calls appends messages instead
                // of replacing them.
                _messageStore!.Add(CurrentEditContext!.Field(err.Key), err.Value);
            }

            // Without this notification, the validation message components would not re-render to
            // show the new messages.
            CurrentEditContext!.NotifyValidationStateChanged();
        }

        public void ClearErrors()
        {
            _messageStore!.Clear();
            CurrentEditContext!.NotifyValidationStateChanged();
        }
    }
