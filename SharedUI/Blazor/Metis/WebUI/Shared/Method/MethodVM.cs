using Metis.Domain.Common.Controls;

namespace Metis.WebUI.Shared.Method
{
    /// <summary>
    /// A method (a form) as the server defines it (api/method, api/methodkey): its names and keys,
    /// its controls in order, and how it is shown.
    /// </summary>
    public class MethodVM
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DisplayKey { get; set; }
        public string ProcedureKey { get; set; }
        public string ContextKey { get; set; }
        public string Acid { get; set; }
        public string SaveButtonText { get; set; } = "Save";
        public string XmlConfig { get; set; }
        public bool Editable { get; set; } = true;
        public MethodViewMode ViewMode { get; set; }
        public bool IsValid { get; set; } = true;
        public List<BaseControl> Controls { get; set; } = new List<BaseControl>();

        /// <summary>
        /// The prefix of the page ids of its controls and of its scripts.
        /// </summary>
        public string Prefix => $"m{Oid}";

        /// <summary>
        /// True when the control reloads from another: it has triggers, or another control lists it as a listener.
        /// </summary>
        public bool IsObserverOfAnyControl(BaseControl control)
        {
            if (control == null)
                return false;
            return control.Triggers?.Count > 0
                || Controls.Any(c => c != control && c.Listeners?.Any(l => l.ControlKey == control.Key) == true);
        }
    }
}
