namespace Metis.WebUI.Shared.Method
{
    /// <summary>
    /// The methods offered in a section and region for a context (api/methods), such as a node's
    /// actions (ITEMMENU) or its wizard (WIZARD, the last one).
    /// </summary>
    public class MethodsVm
    {
        public List<MethodVM> Methods { get; set; } = new List<MethodVM>();
    }
}
