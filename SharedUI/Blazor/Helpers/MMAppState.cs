using System.Reflection;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Common.Breadcrum;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.LeftSideMenu;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Helpers
{
    /// <summary>
    /// The state the pages of one signed-in session share (one instance per app): the system and
    /// user info, the menu, the current context and breadcrumb, the list criteria. Components
    /// subscribe to ChangeState and re-render when StateChanged is called.
    /// </summary>
    public class MMAppState
    {
        private readonly NavigationManager _navigationManager;

        public MMAppState(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
            InitBreadCrumIfApply();
        }

        public event Action ChangeState;

        /// <summary>Until the shell has loaded it, the method forms keep auto-saving (their default).</summary>
        public SystemInfoDto SystemInfo { get; set; } = new SystemInfoDto { AutoSaveEnabled = true };
        public UserInfoDto UserInfo { get; set; } = new UserInfoDto();
        public bool IsDebugMode { get; set; }
        public bool ShorLogOutModal { get; set; }
        public GenericModal StateModalInfo { get; set; }

        public List<SectionMenuDto> Sections { get; set; }
        public SectionMenuDto SectionSelected { get; private set; }
        public PageContextInfo CurrentContext { get; set; } = new PageContextInfo();
        public MBreadcrumb Breadcrumb { get; set; }
        public MNodeDto CurrentNode { get; set; }
        public string CurrentProcessName { get; set; }
        public string CurrentStepName { get; set; }
        public string StepKey { get; set; }
        public string TargetQueueKey { get; set; }
        public int QueueOid { get; set; }
        /// <summary>The queue and step a workflow route goes to, and its comment (the workflow bar's dialog).</summary>
        public int TargetQueueId { get; set; }
        public string StepComment { get; set; } = string.Empty;
        /// <summary>Set when a workflow route was saved.</summary>
        public bool WorkflowChange { get; set; }
        public bool RenderViewsContainer { get; set; } = true;
        public MercurySectionState MercurySection { get; set; } = new MercurySectionState();

        public NodesCriteriaDto NodesCriteria { get; set; } = new NodesCriteriaDto();
        public NodesCriteriaDto TasksCriteria { get; set; } = new NodesCriteriaDto();
        public NodesCriteriaDto ItemsCriteria { get; set; } = new NodesCriteriaDto();
        public NodesCriteriaDto SearchCriteria { get; set; } = new NodesCriteriaDto();
        public NodesCriteriaDto DashboardCriteria { get; set; } = new NodesCriteriaDto();

        public void StateChanged()
        {
            ChangeState?.Invoke();
        }

        public void SetSections(List<SectionMenuDto> sections)
        {
            Sections = sections;
            StateChanged();
        }

        /// <summary>
        /// Marks the menu entry of the current section; the same entry again changes nothing.
        /// </summary>
        public void SetSectionSelected(SectionMenuDto section)
        {
            if (section == null || section.Title == SectionSelected?.Title && section.Url == SectionSelected?.Url)
                return;
            SectionSelected = section;
            StateChanged();
        }

        /// <summary>
        /// The context a page works in, taken from its page info.
        /// </summary>
        public void SetCurrentContext(InfoPageVm page)
        {
            CurrentContext.SectionKey = page.SectionKey;
            CurrentContext.XPath = page.Xpath;
            CurrentContext.Identity = page.Identity;
            StateChanged();
        }

        /// <summary>
        /// Gives the state a trail to fill when it has none.
        /// </summary>
        public void InitBreadCrumIfApply()
        {
            Breadcrumb ??= new MBreadcrumb(_navigationManager);
        }

        /// <summary>
        /// Empties the trail down to Home and lets the pages rebuild it.
        /// </summary>
        public void CleanBreadCrum()
        {
            if (Breadcrumb?.ListBreadcrumb != null)
                Breadcrumb.ListBreadcrumb = Breadcrumb.ListBreadcrumb.Take(1).ToList();
            CurrentNode = null;
            StateChanged();
        }

        public PropertyInfo[] GetSysInfoProps()
        {
            return SystemInfo?.GetType().GetProperties();
        }

        public PropertyInfo[] GetUserInfoProps()
        {
            return UserInfo?.GetType().GetProperties();
        }

        /// <summary>
        /// The node a list opens next, before the page of its route rebuilds the trail.
        /// </summary>
        public void SetCurrentNode(MNodeDto node)
        {
            CurrentNode = node;
        }
        // The method forms.
        public string AppName => SystemInfo?.Alias;
        public bool LoadingMethod { get; set; }
        public int CurrentMethodOid { get; private set; }
        public bool WizardStepsCollapsed { get; set; }
        public bool IsSavingGrid { get; set; }
        public AccordionsState AccordionState { get; } = new AccordionsState();

        public void SetCurrentMethodOid(int oid)
        {
            CurrentMethodOid = oid;
        }

        /// <summary>
        /// While a grid saves its rows, the forms hide their buttons.
        /// </summary>
        public void SetSavingGrid(bool isSaving)
        {
            IsSavingGrid = isSaving;
            StateChanged();
        }

        /// <summary>
        /// A method form of a page is the container; the forms under its grid's rows (GridMethodEditor)
        /// are its accordions, validated and saved with it.
        /// </summary>
        public void AddAccordionState(SharedUI.Shared.Methods.Controls.MMMethodControlsManager manager, string startKind)
        {
            if (string.Equals(startKind, "GridMethodEditor", StringComparison.OrdinalIgnoreCase))
            {
                if (!AccordionState.Accordions.Contains(manager))
                    AccordionState.Accordions.Add(manager);
            }
            else if (string.IsNullOrEmpty(startKind) || startKind == "method")
            {
                AccordionState.Contaier = manager;
            }
        }

        public void RessetAccordionsState(string startKind, string key)
        {
            if (string.Equals(startKind, "GridMethodEditor", StringComparison.OrdinalIgnoreCase))
            {
                AccordionState.Accordions.RemoveAll(a => a.Key == key);
            }
            else if (string.IsNullOrEmpty(startKind) || startKind == "method")
            {
                AccordionState.Contaier = null;
                AccordionState.Accordions.Clear();
            }
        }
    }

    /// <summary>
    /// What the sections of a node's view tell each other: whether the progress board has anything to show.
    /// </summary>
    public class MercurySectionState
    {
        public bool KanbanHasElements { get; set; }
    }

    /// <summary>
    /// The method form that saves a page (Contaier) and the forms saved with it (Accordions).
    /// </summary>
    public class AccordionsState
    {
        public SharedUI.Shared.Methods.Controls.MMMethodControlsManager Contaier { get; set; }
        public List<SharedUI.Shared.Methods.Controls.MMMethodControlsManager> Accordions { get; } = new List<SharedUI.Shared.Methods.Controls.MMMethodControlsManager>();
    }
}
