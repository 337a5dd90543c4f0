/*
 * Turns the current base-relative URL into a breadcrumb trail and a set of context fields: section
 * key, context xpath, identity and workflow queue and step data. BuildBreadcrum lowercases the
 * path and tests it against every route pattern in turn. Each match runs a builder that resets the
 * trail, adds the section item, then appends node items fetched from the node API, with each URL
 * extending the previous item's URL. A later match can overwrite an earlier one unless
 * isCompleteBreadcrumb was set. Failures drop the trail to null, Reset recreates it, and SetState
 * must run before GetSections, which reads the state.
 */
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Common.Breadcrum;
using Metis.WebUI.Shared.ExploreDatabase;
using Metis.WebUI.Shared.LeftSideMenu;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SharedUI.Helpers;

public class MBreadcrumBuilder
{
    /// <summary>
    /// Null when the parameterless constructor is used, as are the navigation manager and trail.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationManager;
    /// <summary>
    /// Supplies a cached section list that GetSections prefers over a server call.
    /// </summary>
    private MMAppState _state;

    /// <summary>
    /// Menu sections searched by GetSectionByKey, filled by GetSections.
    /// </summary>
    private SectionMenuVM _sections;
    private const string _coMytasksSimple = @"^mytasks\/(\d*)\/(\d*)$";
    /// <summary>
    /// The group (([^\D_]*)_)+([^\D_]*) matches digit runs joined by underscores, such as
    /// "12/5_7_9" after "mytasks/", so one segment carries a chain of node oids.
    /// </summary>
    private const string _coMytasksContextIdentity = @"^mytasks\/(\d*)\/(([^\D_]*)_)+([^\D_]*)$";

    private const string _coMytasksSimpleView = @"^mytasks\/(\d*)\/(\d*)\/(\w*)$";
    private const string _coMytasksContextIdentityView = @"^mytasks\/(\d*)\/(([^\D_]*)_)+([^\D_]*)\/(\w*)$";

    private const string _coMytasksSimpleMethod = @"^mytasks\/(\d*)\/(\d*)\/method\/(\d*)$";
    private const string _coMytasksContextIdentityMethod = @"^mytasks\/(\d*)\/(([^\D_]*)_)+([^\D_]*)\/method\/(\d*)$";

    private const string _coMytasksSimpleWizard = @"^mytasks\/(\d*)\/(\d*)\/wizard\/(\d*)$";

    private const string _coSimpleWizard = @"^wizard\/(\d*)$";
    private const string _coNewMethod = @"^new\/(\d*)$";

    private const string _coExplorerTypesSimple = @"^explorer\/types\/(\w*)\/(\d*)$";
    private const string _coExplorerTypesSimpleMethod = @"^explorer\/types\/(\w*)\/(\d*)\/method\/(\d*)$";
    private const string _coExplorerTypesContextIdentity = @"^explorer\/types\/(\w*)\/(([^\D_]*)_)+([^\D_]*)$";
    private const string _coExplorerTypesContextIdentityView = @"^explorer\/types\/(\w*)\/(([^\D_]*)_)+([^\D_]*)\/(\w*)$";

    private const string _coMypastItemsNodeId = @"^myitems\/(\d*)$";
    private const string _coMypastItemsNodeIdMethod = @"^myitems\/(\d*)\/method\/(\d*)$";
    private const string _coHelpIdentity = @"^help\/(\d*)$";
    private const string _coHelpIdentityMethod = @"^help\/(\d*)\/method\/(\d*)$";

    private const string _coGenericSectionSimple = @"^(\w*)\/(\d*)$";
    private const string _coGenericSectionContextIdentity = @"^(\w*)\/(([^\D_]*)_)+([^\D_]*)$";
    private const string _coGenericSectionSimpleMethod = @"^(\w*)\/(\d*)\/method\/(\d*)$";
    private const string _coGenericSectionContextIdentityMethod = @"^(\w*)\/(([^\D_]*)_)+([^\D_]*)\/method\/(\d*)$";
    private const string _coGenericSectionContextIdentityView = @"^(\w*)\/(([^\D_]*)_)+([^\D_]*)\/(\w*)$";

    private const string _coSearchResultsNodeId = @"^searchresults\/category\/(.*)\/terms\/(.*)\/types\/(\w*)\/(\d*)$";
    private const string _coSearchResultsSimple = @"^searchresults\/category\/(.*)\/terms\/(.*)$";
    private const string _coSearchResultsSimpleNodeId = @"^searchresults\/category\/(.*)\/terms\/(.*)\/(\d*)$";
    private const string _coSearchResultsSimpleContextIdentity = @"^searchresults\/category\/(.*)\/terms\/(.*)\/(([^\D_]*)_)+([^\D_]*)$";
    private const string _coSearchResultsSimpleContextIdentityView = @"^searchresults\/category\/(.*)\/terms\/(.*)\/(([^\D_]*)_)+([^\D_]*)\/(\w*)$";
    private const string _coSearchResultsContextIdentity = @"^searchresults\/category\/(.*)\/terms\/(.*)\/types\/(\w*)\/(([^\D_]*)_)+([^\D_]*)$";
    private const string _coSearchResultsContextIdentityView = @"^searchresults\/category\/(.*)\/terms\/(.*)\/types\/(\w*)\/(([^\D_]*)_)+([^\D_]*)\/(\w*)$";

    /// <summary>
    /// Joins a rule's type key and key in one URL segment; BuildWFInfoBreadcrum splits on it and
    /// SetWFEntity writes it back, so the two must stay the same.
    /// </summary>
    private const string _coSeparatorForWFRuleLink = "__";

    /// <summary>
    /// Becomes null whenever a step fails; several setters test for null before adding items.
    /// </summary>
    private MBreadcrumb _breadcrum;
    /// <summary>
    /// Type list cached after the first fetch in SetTypeInfo and reused by later builds.
    /// </summary>
    private NodesByTypesVM _nodesTypesInfo;
    public SectionMenuVM Sections { get { return _sections; } }
    public MBreadcrumb Breadcrumb { get { return _breadcrum; } }
    public NodesByTypesVM NodeTypesInfo { get { return _nodesTypesInfo; } }
    public SectionMenuDto? CurrentSection { get; set; }
    public string SectionKey { get; set; }
    public string ContextXPath { get; set; }
    public string Identity { get; set; }
    public string ProcessName { get; set; }
    public string StepName { get; set; }
    public string StepKey { get; set; }
    public string TargetQueueKey { get; set; }
    public int QueueOid { get; set; }
    /// <summary>
    /// Set by builders whose trail must not be replaced by later, more generic patterns in the same
    /// BuildBreadcrum pass; the generic builders check it first.
    /// </summary>
    public bool isCompleteBreadcrumb { get; set; }
    public MBreadcrumBuilder()
    {
    }
    public MBreadcrumBuilder(HttpClient httpClient, NavigationManager navigationManager)
    {
        _httpClient = httpClient;
        _navigationManager = navigationManager;
        _breadcrum = new MBreadcrumb(_navigationManager);
    }

    /// <summary>
    /// Must be called before any Build method, since GetSections reads _state.Sections without a
    /// null check.
    /// </summary>
    public void SetState(MMAppState state)
    {
        _state = null;
        _state = state;
    }

    public async Task Build(string[] parameters)
    {
    }
    /// <summary>
    /// Trail holds only Home and the section named by the first path segment.
    /// </summary>
    public async Task BuildSectionBreadcrum()
    {
        await GetSections();
        await Reset();
        await SetSection();
    }
    /// <summary>
    /// Builds workflow, then step, then rule, each level only when the previous key is present; an
    /// empty workflow key drops the trail.
    /// </summary>
    public async Task BuildWFInfoBreadcrum(string wfKey, string wfStepKey, string wfRuleKey)
    {
        await GetSections();
        await Reset();
        await SetSection();

        if (ObjectExtensions.IsUseful(wfKey))
        {
            await SetWF(wfKey);
            if (ObjectExtensions.IsUseful(wfStepKey))
            {
                await SetWFEntity("WORKFLOW_STEP", wfStepKey);
                if (ObjectExtensions.IsUseful(wfRuleKey))
                {
                    // A key "T__K" splits into type key "T" and key "K"; a key without "__" yields
                    // a single element, so rulenfo[1] would throw.
                    var rulenfo = wfRuleKey.Split(_coSeparatorForWFRuleLink);
                    await SetWFEntity(rulenfo[0], rulenfo[1]);
                }
            }
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    public async Task BuildExplorerTypesSimpleBreadcrum()
    {
        // For "explorer/types/abc" the split gives ["explorer","types","abc"], so index 2 is the
        // type key.
        var path = _navigationManager.ToBaseRelativePath(_navigationManager.Uri).ToLower();
        var parameters = path.Split("/");
        var typeKey = parameters[2];
        await GetSections();
        await Reset();
        await SetSection();
        await SetTypeInfo(typeKey);
    }
    /// <summary>
    /// Matches only the bare search pattern; other search paths go through BuildBreadcrum.
    /// </summary>
    public async Task BuildSearchCategoryBreadcrum()
    {
        await GetSections();
        await Reset();
        var path = _navigationManager.ToBaseRelativePath(_navigationManager.Uri);
        var res16 = Regex.Match(path, _coSearchResultsSimple, RegexOptions.IgnoreCase);
        if (res16.Success)
        {
            await BuildSearchResultsSimpleBreadcum(res16);
        }
    }
    /// <summary>
    /// Every pattern is tried, not just the first match, so the order below decides which builder
    /// has the last word. For "new/5", _coNewMethod sets isCompleteBreadcrumb and
    /// _coGenericSectionSimple, which also matches, is then skipped. For "wizard/5" nothing sets
    /// the flag, so the generic simple pattern rebuilds the trail with node 5.
    /// </summary>
    public async Task BuildBreadcrum()
    {
        await GetSections();
        isCompleteBreadcrumb = false;
        // Keeps the original case for the search builders, whose title and type key segments come
        // from this string.
        var normalpath = _navigationManager.ToBaseRelativePath(_navigationManager.Uri);
        var path = _navigationManager.ToBaseRelativePath(_navigationManager.Uri).ToLower();

        var res10 = Regex.Match(path, _coMytasksSimple, RegexOptions.IgnoreCase);
        if (res10.Success) await BuildMytasksSimpleBreadcrum(res10);

        var res11 = Regex.Match(path, _coMytasksContextIdentity, RegexOptions.IgnoreCase);
        if (res11.Success) await BuildMytasksCtxIdentityBreadcrum(res11);

        var res12 = Regex.Match(path, _coMytasksSimpleView, RegexOptions.IgnoreCase);
        if (res12.Success) await BuildMytasksSimpleBreadcrum(res12);

        var res13 = Regex.Match(path, _coMytasksContextIdentityView, RegexOptions.IgnoreCase);
        if (res13.Success) await BuildMytasksCtxIdentityBreadcrum(res13);

        var res14 = Regex.Match(path, _coMytasksSimpleMethod, RegexOptions.IgnoreCase);
        if (res14.Success) await BuildMytasksSimpleBreadcrum(res14);

        var res15 = Regex.Match(path, _coMytasksContextIdentityMethod, RegexOptions.IgnoreCase);
        if (res15.Success) await BuildMytasksCtxIdentityBreadcrum(res15);

        var res16 = Regex.Match(path, _coMytasksSimpleWizard, RegexOptions.IgnoreCase);
        if (res16.Success) await BuildMytasksSimpleBreadcrum(res16);

        var res17 = Regex.Match(path, _coSimpleWizard, RegexOptions.IgnoreCase);
        if (res17.Success) await BuildSection(res17);

        var res18 = Regex.Match(path, _coNewMethod, RegexOptions.IgnoreCase);
        if (res18.Success) await BuildSectionMethod(res18);

        var res20 = Regex.Match(path, _coExplorerTypesSimple, RegexOptions.IgnoreCase);
        if (res20.Success) await BuildExplorerTypesBreadcrum(res20);

        var res24 = Regex.Match(path, _coExplorerTypesSimpleMethod, RegexOptions.IgnoreCase);
        if (res24.Success) await BuildExplorerTypesBreadcrum(res24);

        var res21 = Regex.Match(path, _coExplorerTypesContextIdentity, RegexOptions.IgnoreCase);
        if (res21.Success) await BuildExplorerTypesCtxIdentityBreadcrum(res21);

        var res23 = Regex.Match(path, _coExplorerTypesContextIdentityView, RegexOptions.IgnoreCase);
        if (res23.Success) await BuildExplorerTypesCtxIdentityBreadcrum(res23);

        //Matchear con el resto de secciones
        var res30 = Regex.Match(path, _coMypastItemsNodeId, RegexOptions.IgnoreCase);
        if (res30.Success) await BuildSectionNodeId(res30);

        var res31 = Regex.Match(path, _coHelpIdentity, RegexOptions.IgnoreCase);
        if (res31.Success) await BuildSectionNodeId(res31);

        var res32 = Regex.Match(path, _coHelpIdentityMethod, RegexOptions.IgnoreCase);
        if (res32.Success) await BuildSectionNodeId(res32);

        var res33 = Regex.Match(path, _coGenericSectionSimple, RegexOptions.IgnoreCase);
        if (res33.Success) await BuildSectionNodeId(res33);

        var res35 = Regex.Match(path, _coGenericSectionContextIdentity, RegexOptions.IgnoreCase);
        if (res35.Success) await BuildSectionIdentity(res35);
        
        var res36 = Regex.Match(path, _coGenericSectionSimpleMethod, RegexOptions.IgnoreCase);
        if (res36.Success) await BuildSectionNodeId(res36);

        var res37 = Regex.Match(path, _coGenericSectionContextIdentityMethod, RegexOptions.IgnoreCase);
        if (res37.Success) await BuildSectionIdentity(res37);

        var res34 = Regex.Match(path, _coGenericSectionContextIdentityView, RegexOptions.IgnoreCase);
        if (res34.Success) await BuildSectionIdentity(res34);

        // A path like "searchresults/category/c/terms/t/types/x/5" also matches
        // _coSearchResultsSimpleNodeId further down, because (.*) can swallow "t/types/x"; the
        // flag set here makes that builder return early.
        var res40 = Regex.Match(path, _coSearchResultsNodeId, RegexOptions.IgnoreCase);
        if (res40.Success) await BuildSearchResultsNodeIdBreadcum(normalpath);

        var res41 = Regex.Match(path, _coSearchResultsContextIdentity, RegexOptions.IgnoreCase);
        if (res41.Success) await BuildSearchResultsContextIdentityWithTypeBreadcum(normalpath);

        var res42 = Regex.Match(path, _coSearchResultsContextIdentityView, RegexOptions.IgnoreCase);
        if (res42.Success) await BuildSearchResultsContextIdentityWithTypeBreadcum(normalpath);

        var res43 = Regex.Match(path, _coSearchResultsSimpleNodeId, RegexOptions.IgnoreCase);
        if (res43.Success) await BuildSearchResultsNodeIdSimpleBreadcum(res43);

        var res44 = Regex.Match(path, _coSearchResultsSimpleContextIdentity, RegexOptions.IgnoreCase);
        if (res44.Success) await BuildSearchResultsContextBreadcum(res44);
    }
    /// <summary>
    /// Later setters and the Reset summary rely on the null trail meaning "no breadcrumb".
    /// </summary>
    public async Task InvalidBreadcrumb()
    {
        _breadcrum = null;
    }

    /// <summary>
    /// Starts a new trail, also after an earlier pattern of the same pass has dropped it.
    /// </summary>
    public Task Reset()
    {
        _breadcrum ??= new MBreadcrumb(_navigationManager);
        _breadcrum.ListBreadcrumb = null;
        _breadcrum.AddInitial("Home", "/");
        return Task.CompletedTask;
    }
    /// <summary>
    /// Any missing node or an oid below 1 redirects to /notfound and returns null, so callers must
    /// check the result.
    /// </summary>
    private async Task<MNodeDto> GetNodeInfo(int oid)
    {
        var node = await _httpClient.GetFromJsonAsync<MNodeDto>($"api/node/{oid}");
        if (node == null || node.Oid < 1)
        {
            NotFoundPage();
            return null;
        }

        return node;
    }
    // Obtener la informacion de un nodo desde la BBDD
    private async Task<MNodeDto> GetNodeInfoTypeKeyTypeSource(string typeKey, string uKey)
    {
        var node = await _httpClient.GetFromJsonAsync<MNodeDto>($"api/node/guid/" + typeKey + "/" + uKey);
        if (node == null || node.Oid < 1)
        {
            NotFoundPage();
            return null;
        }
        return node;
    }
    // Obtener la informacion de los nodos de un identity
    private async Task<List<MNodeDto>> GetIdentityNodes(string identity)
    {
        var response = await _httpClient.GetAsync("api/node/getidentitynodes/" + identity);

        if (response.IsSuccessStatusCode)
        {
            string respuestaStr = await response.Content.ReadAsStringAsync();
            if (respuestaStr.IsUseful())
            {
                var nodes = JsonSerializer.Deserialize<List<MNodeDto>>(respuestaStr, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,

                });
                if (nodes == null || nodes.Count == 0 || nodes.Any(n => n.Oid == 0))
                {
                    await InvalidBreadcrumb();
                    return new List<MNodeDto>();
                }
                return nodes;
            }
            else
            {
                await InvalidBreadcrumb();
                return new List<MNodeDto>();
            }
        }
        else
        {
            await InvalidBreadcrumb();
            return new List<MNodeDto>();
        }
    }
    private void NotFoundPage()
    {
        // The first false is forceLoad, so routing stays client-side.
        _navigationManager.NavigateTo("/notfound", false, false);
    }
    // Contruccion del breadcrum en menu de tareas
    public async Task BuildMytasksSimpleBreadcrum(Match myTasksParams)
    {
        var parameters = myTasksParams.Value.ToString().Split('/');
        if (int.TryParse(parameters[1], out var queueOid) && int.TryParse(parameters[2], out var taskOid))
        {
            await Reset();
            await SetSection();
            await SetQueueTask(queueOid, taskOid);
        }
        else
        {
            _breadcrum = null;
        }
    }
    /// <summary>
    /// For "mytasks/12/5_7" the queue oid is 12 and the identity chain is "5_7". A view or method
    /// suffix lands at index 3 and is ignored.
    /// </summary>
    private async Task BuildMytasksCtxIdentityBreadcrum(Match myTasksParams)
    {
        var parameters = myTasksParams.Value.ToString().Split('/');
        var identity = parameters[2];
        if (int.TryParse(parameters[1], out var queueOid))
        {
            await Reset();
            await SetSection();
            await SetQueueIdentity(queueOid, identity);
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    // Contruccion del breadcrum en tipos
    private async Task BuildExplorerTypesBreadcrum(Match explorerParams)
    {
        var parameters = explorerParams.Value.ToString().Split("/");
        var typeKey = parameters[2];

        if (int.TryParse(parameters[3], out var nodeOid))
        {
            await Reset();
            await SetSection();
            await SetTypeInfo(typeKey);
            await SetNodeId(nodeOid);
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    /// <summary>
    /// No integer check is needed on the identity, since the regex only admits digits and
    /// underscores there.
    /// </summary>
    private async Task BuildExplorerTypesCtxIdentityBreadcrum(Match explorerParams)
    {
        var parameters = explorerParams.Value.ToString().Split("/");
        var typeKey = parameters[2];
        var identity = parameters[3];
        await Reset();
        await SetSection();
        await SetTypeInfo(typeKey);
        await SetContextIdentity(identity);
    }
    // Construccion del breadcrum de section
    private async Task BuildSectionNodeId(Match parameters)
    {
        if (!isCompleteBreadcrumb)
        {
            var parts = parameters.Value.ToString().Split("/");
            if (int.TryParse(parts[1], out var nodeId))
            {
                await Reset();
                await SetSection();
                await SetNodeId(nodeId);
            }
            else
            {
                await InvalidBreadcrumb();
            }
        }
    }
    // Construccion del breadcrum de sections
    private async Task BuildSection(Match parameters)
    {
        var parts = parameters.Value.ToString().Split("/");
        var nodeId = parts[1];
        await Reset();
        await SetSection();
    }
    // Construccion del breadcrum de section por method
    private async Task BuildSectionMethod(Match parameters)
    {
        var parts = parameters.Value.ToString().Split("/");
        var nodeId = parts[1];
        await Reset();
        await SetSection();
        isCompleteBreadcrumb = true;
    }
    // Construccion del breadcrum de sections
    private async Task BuildSectionIdentity(Match parameters)
    {
        if (!isCompleteBreadcrumb)
        {
            var parts = parameters.Value.ToString().Split("/");
            var identity = parts[1];
            await Reset();
            await SetSection();
            await SetContextIdentity(identity);
            isCompleteBreadcrumb = true;
        }
    }
    /// <summary>
    /// Gets the unlowered path. The last segment is the node oid, and the node item is linked under
    /// "/types/TYPEKEY".
    /// </summary>
    private async Task BuildSearchResultsNodeIdBreadcum(string parameters)
    {
        var parts = parameters.Split("/");
        var nodeId = parts.LastOrDefault();
        if (int.TryParse(nodeId, out var nid))
        {
            await Reset();
            await SetSection();
            await SetSearchCategory(parameters);
            await SetNodeIdWithType(nid);
            isCompleteBreadcrumb = true;
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    /// <summary>
    /// Only Home, the section and the terms item; the last segment is read but not used.
    /// </summary>
    private async Task BuildSearchResultsSimpleBreadcum(Match parameters)
    {
        var parts = parameters.Value.ToString().Split("/");
        var nodeId = parts.LastOrDefault();
        await Reset();
        await SetSection();
        await SetSearchCategory(parameters);
    }
    /// <summary>
    /// Skips when a typed search builder already completed the trail in this pass.
    /// </summary>
    private async Task BuildSearchResultsNodeIdSimpleBreadcum(Match parameters)
    {
        if (isCompleteBreadcrumb) return;
        var parts = parameters.Value.ToString().Split("/");
        var nodeId = parts.LastOrDefault();
        if (int.TryParse(nodeId, out var nid))
        {
            await Reset();
            await SetSection();
            await SetSearchCategory(parameters);
            await SetNodeId(nid);
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    /// <summary>
    /// In "searchresults/category/c/terms/t/types/x/5_7" the split puts "5_7" at index 7. If the
    /// terms segment contained an encoded slash decoded into "/", the index would shift.
    /// </summary>
    private async Task BuildSearchResultsContextIdentityWithTypeBreadcum(string parameters)
    {
        var parts = parameters.Split("/");
        var identity = parts[7];
        await Reset();
        await SetSection();
        await SetSearchCategory(parameters);
        await SetContextIdentityWithType(identity);
        isCompleteBreadcrumb = true;
    }
    /// <summary>
    /// Index 5 is the identity chain in "searchresults/category/c/terms/t/5_7".
    /// </summary>
    private async Task BuildSearchResultsContextBreadcum(Match parameters)
    {
        if (isCompleteBreadcrumb) return;
        var parts = parameters.Value.ToString().Split("/");
        var identity = parts[5];
        await Reset();
        await SetSection();
        await SetSearchCategory(parameters);
        await SetContextIdentity(identity);
    }
    // Geters y setters del breadcrum
    private async Task<string> GetLastUrl()
    {
        var result = string.Empty;
        var lItem = _breadcrum.ListBreadcrumb?.LastOrDefault();
        if (lItem != null)
            result = lItem.Url ?? string.Empty;
        return result;
    }

    /// <summary>
    /// Only workflow queue nodes fill these fields. A name "Proc - Step" has "-" at index 5, so the
    /// process is Substring(0,4) "Proc" and the step is Substring(7) "Step", which assumes one
    /// space on each side of the dash. Both key fields take the queue's type key.
    /// </summary>
    private Task SetWFInfo(MNodeDto queueNode)
    {
        if (queueNode.ClassKey == "WORKFLOW_QUEUE")
        {
            if (queueNode?.Name?.Contains("-") == true)
            {
                ProcessName = queueNode?.Name?.Substring(0, (queueNode.Name.IndexOf("-")) - 1);
                StepName = queueNode?.Name?.Substring(queueNode.Name.IndexOf("-") + 2);
            }
            StepKey = queueNode?.TypeKey;
            TargetQueueKey = queueNode?.TypeKey;
            QueueOid = queueNode.Oid;
        }
        return Task.CompletedTask;
    }
    private Task SetContextInfo(string xpath, string identity)
    {
        ContextXPath = xpath;
        Identity = identity;
        return Task.CompletedTask;
    }
    private async Task SetQueueTask(int queueOid, int taskOid)
    {
        // The API returns the queue node first and the task node last.
        var nodes = await _httpClient.GetFromJsonAsync<List<MNodeDto>>($"api/node/queuetask/{queueOid}/{taskOid}");
        if (nodes.Count == 0 || nodes.Any(n => n.Oid == 0))
        {
            _breadcrum = null;
        }
        else
        {
            var taskNode = nodes?.LastOrDefault();
            var queueNode = nodes?.FirstOrDefault();
            var lasturl = await GetLastUrl();
            // With a section URL "/s", the item URL becomes "/s/12/34" for queue 12 and task 34.
            _breadcrum.AddItem($"{taskNode.Name}", $"{lasturl}/{queueOid}/{taskOid}", false);
            _breadcrum.CurrentNode = taskNode;
            var xpath = $"{queueNode.TypeKey}/{taskNode.TypeKey}";
            // Identity joins both oids, e.g. "12_34".
            var identity = $"{queueOid}_{taskOid}";
            await SetContextInfo(xpath, identity);
            await SetWFInfo(queueNode);
        }

    }
    /// <summary>
    /// Only the first call fetches the type list; if that fetch yields null, the trail is dropped.
    /// </summary>
    private async Task SetTypeInfo(string typeKey)
    {
        if (_nodesTypesInfo != null)
        {
            await SetTypeInfoByKey(typeKey);
        }
        else
        {
            var typesInfo = await _httpClient.GetFromJsonAsync<NodesByTypesVM>($"api/exploredatabase");
            if (typesInfo != null)
            {
                _nodesTypesInfo = typesInfo;
                await SetTypeInfoByKey(typeKey);
            }
            else
            {
                _breadcrum = null;
            }
        }
    }
    private async Task SetTypeInfoByKey(string typeKey)
    {
        // Matches the key case-insensitively, since paths reach here lowercased while type keys
        // may be uppercase.
        var type = _nodesTypesInfo?.Nodes?.Where(t => t.Key?.ToLower() == typeKey.ToLower())
         .FirstOrDefault();
        if (type != null)
        {
            var lasturl = await GetLastUrl();
            // Avoids a doubled "/types" when the section URL already contains it; the key is
            // written in upper case.
            if (lasturl.Contains("/types"))
                _breadcrum.AddItem($"{type.Title}", $"{lasturl}/{type.Key?.ToUpperInvariant()}", false);
            else
                _breadcrum.AddItem($"{type.Title}", $"{lasturl}/types/{type.Key?.ToUpperInvariant()}", false);
        }
        else
        {
            _breadcrum = null;
        }
    }
    /// <summary>
    /// The queue must be a workflow queue node. Item URLs build the chain: queue 12 and identity
    /// "5_7" give ".../12/5" and then ".../12/5_7".
    /// </summary>
    private async Task SetQueueIdentity(int queueOid, string identity)
    {
        var oids = identity.Trim().Split("_");
        var index = 0;
        var queueNode = await GetNodeInfo(queueOid);
        if (queueNode == null || queueNode.ClassKey != "WORKFLOW_QUEUE")
        {
            await InvalidBreadcrumb();
        }
        if (_breadcrum != null)
        {
            var xpath = $"/{queueNode.TypeKey}";
            var nodes = await GetIdentityNodes(identity);
            if (_breadcrum != null)
            {
                foreach (var node in nodes)
                {
                    var currentUrl = await GetLastUrl();

                    if (index == 0) { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}/{queueOid}/{node.Oid}", false); }
                    else { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}_{node.Oid}", false); }

                    // Compares with the count of oids in the identity rather than the count of
                    // nodes returned, so the current node is the one at that position.
                    if (index + 1 == oids.Length)
                    {
                        _breadcrum.CurrentNode = node;
                    }

                    xpath += $"/{node.TypeKey}";
                    index++;
                }
                // The stored identity gets the queue oid in front, e.g. "12_5_7", while the xpath
                // starts at the queue's type key.
                var completeIdentity = $"{queueOid}_{identity}";
                await SetContextInfo(xpath, completeIdentity);
                await SetWFInfo(queueNode);
            }
        }
    }
    /// <summary>
    /// Like SetQueueIdentity without a queue: the first node adds "/oid" and each further node adds
    /// "_oid". The last node becomes current, and the xpath is the nodes' type keys joined by "/".
    /// </summary>
    public async Task SetContextIdentity(string identity)
    {
        int index = 0;
        var xpath = string.Empty;
        var identityNodes = await GetIdentityNodes(identity);
        if (_breadcrum != null)
        {
            foreach (var node in identityNodes)
            {
                var currentUrl = await GetLastUrl();

                if (index == 0) { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}/{node.Oid}", false); }
                else { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}_{node.Oid}", false); }

                if (index + 1 == identityNodes.Count)
                {
                    _breadcrum.CurrentNode = node;
                }

                xpath += $"/{node.TypeKey}";
                index++;
            }
            await SetContextInfo(xpath, identity);
        }
    }
    /// <summary>
    /// Same chain walk as SetContextIdentity, used for typed search results.
    /// </summary>
    public async Task SetContextIdentityWithType(string? identity)
    {
        var oids = identity?.Trim().Split("_");
        var index = 0;
        var xpath = string.Empty;
        var identityNodes = await GetIdentityNodes(identity);
        if (_breadcrum != null)
        {
            foreach (var node in identityNodes)
            {
                var currentUrl = await GetLastUrl();
                if (index == identityNodes.Count) { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}/types/{node.TypeKey?.ToUpperInvariant()}/{node.Oid}", false); }
                else
                {
                    if (index == 0) { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}/{node.Oid}", false); }
                    else { _breadcrum.AddItem($"{node.Name}", $"{currentUrl}_{node.Oid}", false); }
                }

                if (index + 1 == identityNodes.Count)
                {
                    _breadcrum.CurrentNode = node;
                }

                xpath += $"/{node.TypeKey}";
                index++;
            }
            await SetContextInfo(xpath, identity);
        }
    }
    /// <summary>
    /// A missing node drops the trail, but GetNodeInfo has already redirected to /notfound. The
    /// context xpath here is the bare type key, with no leading slash.
    /// </summary>
    public async Task SetNodeId(int nodeOid)
    {
        var node = await GetNodeInfo(nodeOid);
        if (node != null && node.Oid > 0)
        {
            var lastUrl = await GetLastUrl();
            _breadcrum.AddItem($"{node?.Name}", $"{lastUrl}/{nodeOid}", false);
            _breadcrum.CurrentNode = node;
            await SetContextInfo($"{node?.TypeKey}", $"{nodeOid}");
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    /// <summary>
    /// GetNodeInfo returns null after redirecting to /notfound, and the trail is then dropped, as
    /// SetNodeId does.
    /// </summary>
    public async Task SetNodeIdWithType(int nodeOid)
    {
        var node = await GetNodeInfo(nodeOid);
        if (node == null)
        {
            await InvalidBreadcrumb();
            return;
        }
        var lastUrl = await GetLastUrl();
        _breadcrum.AddItem($"{node.Name}", $"{lastUrl}/types/{node.TypeKey?.ToUpperInvariant()}/{nodeOid}", false);
        _breadcrum.CurrentNode = node;
        // Unlike SetNodeId, the xpath gets a leading slash.
        var xpath = $"/{node.TypeKey}";
        var identity = $"{node.Oid}";
        await SetContextInfo(xpath, identity);
    }

    /// <summary>
    /// Uses the first segment of the current path, lowercased, as the section key. It resets
    /// Identity to "1" and ContextXPath to "/SYSTEM_ROOT" so node setters start from the root. The
    /// section item is the only one added with true as the third argument.
    /// </summary>
    public async Task SetSection()
    {
        var section = _navigationManager.ToBaseRelativePath(_navigationManager.Uri);
        section = section.Split("/").FirstOrDefault().ToLower();

        CurrentSection = await GetSectionByKey(section);
        SectionKey = CurrentSection.Key;
        Identity = $"{1}";
        ContextXPath = "/SYSTEM_ROOT";
        _breadcrum.AddItem($"{CurrentSection.Title}", CurrentSection.Url, true);
    }
    /// <summary>
    /// Same as the parameterless overload, but takes the section from the given key instead of the
    /// URL.
    /// </summary>
    public async Task SetSection(string sectionkey)
    {
        sectionkey = sectionkey.Split("/").FirstOrDefault().ToLower();
        CurrentSection = await GetSectionByKey(sectionkey);
        SectionKey = CurrentSection.Key;
        Identity = $"{1}";
        ContextXPath = "/SYSTEM_ROOT";
        _breadcrum.AddItem($"{CurrentSection.Title}", CurrentSection.Url, true);
    }
    /// <summary>
    /// parts[2] is the category and parts[4] the terms. The title is URL-decoded ("a%20b" shows as
    /// "Terms: a b"), while the link keeps the encoded segment.
    /// </summary>
    private async Task SetSearchCategory(Match parameters)
    {
        var parts = parameters.Value.ToString().Split("/");
        var lasturl = await GetLastUrl();
        var title = System.Net.WebUtility.UrlDecode(parts[4]);
        _breadcrum.AddItem($"Terms: {title}", $"{lasturl}/category/{parts[2]}/terms/{parts[4]}", false);
    }
    private async Task SetSearchCategory(string parameters)
    {
        var parts = parameters.Split("/");
        var lasturl = await GetLastUrl();
        var title = System.Net.WebUtility.UrlDecode(parts[4]);
        _breadcrum.AddItem($"Terms: {title}", $"{lasturl}/category/{parts[2]}/terms/{parts[4]}", false);
    }
    /// <summary>
    /// Looks the workflow up by type key "WORKFLOW" and its key; the item URL ends in the node key
    /// rather than its oid.
    /// </summary>
    private async Task SetWF(string wfKey)
    {
        var node = await GetNodeInfoTypeKeyTypeSource("WORKFLOW", wfKey);
        if (node != null && node.Oid > 0)
        {
            var lastUrl = await GetLastUrl();
            _breadcrum.AddItem($"{node?.Name}", lastUrl + "/" + node?.Key, false);
            _breadcrum.CurrentNode = node;
            await SetContextInfo($"{node?.TypeKey}", $"{node?.Oid}");
        }
        else
        {
            await InvalidBreadcrumb();
        }
    }
    /// <summary>
    /// Does nothing once the trail is gone. It extends the existing xpath and identity, so workflow
    /// oid 10, step 20 and rule 30 give identity "10_20_30".
    /// </summary>
    private async Task SetWFEntity(string nodeTypeKey, string nodeKey)
    {
        if (_breadcrum != null)
        {
            var node = await GetNodeInfoTypeKeyTypeSource(nodeTypeKey, nodeKey);
            if (node != null && node.Oid > 0)
            {
                var lastUrl = await GetLastUrl();
                // Rule links put type key and key in one segment with "__", matching the split in
                // BuildWFInfoBreadcrum.
                string wfUrl = (node.ClassKey == "WORKFLOW_RULE") ? $"{lastUrl}/{node?.TypeKey}{_coSeparatorForWFRuleLink}{node?.Key}" : lastUrl + "/" + node?.Key;
                _breadcrum.AddItem($"{node?.Name}", wfUrl, false);
                _breadcrum.CurrentNode = node;
                await SetContextInfo($"{ContextXPath}/{node?.TypeKey}", $"{Identity}_{node?.Oid}");
            }
            else
            {
                await InvalidBreadcrumb();
            }
        }
    }

    public async Task GetSections()
    {
        try
        {
            // The server is queried only while neither this builder nor the state holds sections.
            // Otherwise the state's list, when it has one, replaces _sections.
            if (_sections == null && _state.Sections == null)
            {
                _sections = await _httpClient.GetFromJsonAsync<SectionMenuVM>("api/menu");
            }
            else if (_state.Sections != null)
            {
                _sections = new SectionMenuVM();
                _sections.SectionMenuDto = _state.Sections;
            }
        }
        catch (Exception e)
        {

        }
    }

    /// <summary>
    /// Takes the first section whose URL contains the key, ignoring case, so the match is a
    /// substring match. Without a match, new, searchresults and help get fixed entries. Any other
    /// key becomes an "EXPLORER" section, e.g. "abc" gives title "abc" and URL "/abc".
    /// </summary>
    public Task<SectionMenuDto> GetSectionByKey(string sectionKey)
    {
        var result = _sections?.SectionMenuDto?.Where(s => s.Url.ToLower().Contains(sectionKey.ToLower() ?? "")).FirstOrDefault();
        if (result == null)
        {
            if (sectionKey == "new")
            {
                result = new SectionMenuDto();
                result.Title = "New";
                result.Url = "/new";
                result.Alias = "Create a new item...";
                result.Key = "NEW";
            }
            else if (sectionKey == "searchresults")
            {
                result = new SectionMenuDto();
                result.Title = "Search";
                result.Url = "searchresults";
                result.Key = "SEARCH";
            }
            else if (sectionKey == "help")
            {
                result = new SectionMenuDto();
                result.Title = "Help";
                result.Url = "/help";
                result.Key = "HELP";
            }
            else
            {
                result = new SectionMenuDto();
                result.Title = sectionKey ?? "";
                result.Url = "/" + sectionKey;
                result.Key = "EXPLORER";
            }
        }
        return Task.FromResult(result);
    }
}
