// Namespaces that the library's files import without using any type of them; declared so the imports resolve.
namespace Metis.Domain.DTOs { }
namespace SharedUI.RazorEntityTableGenerator.ReusableGenericComponents { }
namespace SharedUI.Toast { }
namespace SharedUI.Authorization { }
// Imported by the tasks, items, explorer, search, views and dashboards files.
namespace Metis.Domain.Administration { }
namespace Metis.Domain.Base { }
namespace Metis.Domain.Blazor.Validators { }
namespace Metis.Domain.Extensions { }
namespace Metis.WebUI.Shared.Admin { }
namespace Metis.WebUI.Shared.Base { }
namespace Metis.WebUI.Shared.Change { }
namespace Metis.WebUI.Shared.Common.Dto { }
namespace Metis.WebUI.Shared.Common.Models.Navigation { }
namespace Metis.WebUI.Shared.ContextIndicator { }
namespace Metis.WebUI.Shared.Methods { }
namespace Metis.WebUI.Shared.Model { }
namespace Metis.WebUI.Shared.MyCases { }
namespace Metis.WebUI.Shared.Note { }
namespace Metis.WebUI.Shared.Resource { }
namespace Metis.WebUI.Shared.Settings { }
namespace SharedUI.Brabenia { }
namespace SharedUI.Components { }
namespace SharedUI.DTO.Client { }
namespace SharedUI.DTO.Nodes { }
namespace SharedUI.DataServices.Catalog { }
namespace SharedUI.DataServices.Nodes { }
namespace SharedUI.Extensions { }
namespace SharedUI.Helpers.AppLanguage { }
namespace SharedUI.Helpers.Formatting { }
namespace SharedUI.Models { }
namespace SharedUI.Pages.Workflows { }
namespace SharedUI.Shared.Admin.Modals { }
namespace SharedUI.Shared.Admin.Offline { }
namespace SharedUI.Shared.Common.Displays { }
namespace SharedUI.Shared.Menu { }
namespace SharedUI.Shared.MyCases { }
namespace SharedUI.Shared.Node { }
namespace SharedUI.Stores { }
namespace Blazor.AdminLte.StatusAlert { }
namespace Syncfusion.Blazor.Buttons { }
namespace Syncfusion.Blazor.Calendars { }
namespace Syncfusion.Blazor.DropDowns { }
namespace Syncfusion.Blazor.Grids { }
namespace Syncfusion.Blazor.Inputs { }
namespace Syncfusion.Blazor.RichTextEditor { }
namespace Metis.Domain.Constants
{
    /// <summary>
    /// The product's constants (imported with using static by the workflow bar).
    /// </summary>
    public static class MetisConstants { }
}
