/*
 * Holds a single Blazor callback that receives a `CeldValue` when a row is validated.
 */
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Shared.Methods.Controls.Common
{
    public class MGridValidator
    {
        public EventCallback<CeldValue> OnRowValidation { get; set; }
    }
}
