/*
 * Loads system task information from the api/tasksinfo endpoint once when the component
 * initializes and exposes it as Model.
 */
namespace SharedUI.Shared.MyTasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.MyTasks;
using System.Net.Http.Json;

public partial class TasksInfo:ComponentBase
{
    [Inject] public HttpClient Http { get; set; }
       public TasksSystemInfoVM Model { get; set; } = new TasksSystemInfoVM();
    protected override async Task OnInitializedAsync() 
    {
        try
        {
            Model = await Http.GetFromJsonAsync<TasksSystemInfoVM>("api/tasksinfo");
        } 
        catch (AccessTokenNotAvailableException exception)
        {
            // When no access token can be obtained, Redirect sends the user into the
            // authentication flow instead of surfacing the error, and Model keeps its default
            // instance.
            exception.Redirect();
        }
    }
}
