using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;

namespace Metis.WebUI.Shared.Common.Breadcrum
{
    /// <summary>
    /// The trail of the current page: Home, the section, then one item per context level.
    /// </summary>
    public class MBreadcrumb
    {
        private readonly NavigationManager _navigationManager;

        public MBreadcrumb(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        public event Action OnChange;
        public List<MBreadcrumbItem> ListBreadcrumb { get; set; }
        public MNodeDto CurrentNode { get; set; }

        /// <summary>
        /// Starts a new trail with its first item (level 0).
        /// </summary>
        public void AddInitial(string title, string url)
        {
            ListBreadcrumb = new List<MBreadcrumbItem>();
            AddItem(title, url, false);
        }

        public void AddItem(string title, string url, bool isSection)
        {
            ListBreadcrumb ??= new List<MBreadcrumbItem>();
            ListBreadcrumb.Add(new MBreadcrumbItem { Title = title, Url = url, IsSection = isSection, Level = ListBreadcrumb.Count });
            OnChange?.Invoke();
        }

        /// <summary>
        /// An item of a page that builds its own trail; the active one is the section it stands in.
        /// </summary>
        public void AddItem(string title, string url, bool isSection = false, bool isActive = false)
        {
            AddItem(title, url, isSection || isActive);
        }

        public string GetUrlByIndex(int index)
        {
            return ListBreadcrumb?.ElementAtOrDefault(index)?.Url;
        }

        /// <summary>
        /// Goes back to the item before the current one; forceLoad reloads the page there.
        /// </summary>
        public void NavigateToPreviousContext(bool forceLoad)
        {
            var count = ListBreadcrumb?.Count ?? 0;
            var url = count > 1 ? GetUrlByIndex(count - 2) : "/";
            _navigationManager.NavigateTo(url, forceLoad);
        }
    }

    public class MBreadcrumbItem
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public int Level { get; set; }
        public bool IsSection { get; set; }
    }
}
