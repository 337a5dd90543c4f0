/*
 * Displays a field's validation message, using ErrorMessage when it has text and a localized
 * default otherwise.
 */
namespace SharedUI.Shared.Methods.Controls.Common
{

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;
    using SharedUI.Localization;

    public partial class MMValidationMessage : ComponentBase
    {
        [Parameter] public string Id { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public string ErrorMessage { get; set; }
        [Parameter] public bool IsValid { get; set; }
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;

        private string ErrorMsg()
        {
            // Null, empty and whitespace-only messages all return the localized "is required"
            // text, so a message of "  " gives the default too.
            if (string.IsNullOrEmpty(ErrorMessage) || string.IsNullOrWhiteSpace(ErrorMessage))
            {
                return Localizer["is required"];
            }
            return ErrorMessage;
        }
    }
}
