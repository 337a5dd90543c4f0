/*
 * Fetches tree nodes for a method control from the api/method/treenodes endpoint. GetTreeNodes
 * builds the query through GetQuery, which refills a dictionary kept on the instance, and returns
 * an empty MTreeNodes when the response is missing or flagged as an error.
 */
using System.Web;
using Metis.Domain.Entities.Tree;
using SharedUI.Repositories;

namespace SharedUI.Shared.Methods.Controls.Common.Tree;

public class TreeNodeValueManager
{
    private IHttpWrapper _repository { get; set; }

    private  Dictionary<string, string> _datosQuery = new Dictionary<string, string>();
    
    /// <summary>
    /// Values that match this list after lowercasing are left out of the query.
    /// </summary>
    private readonly List<string> _defaults = new List<string>() { "false", "", "0"};

    public TreeNodeValueManager(IHttpWrapper repository)
    {
        _repository = repository;
    }

    public async Task<MTreeNodes> GetTreeNodes(int methodOid, string controlKey, string filter, string contextXpath, string contextIdentity, string procedure)
    {
        var treeNodes = new MTreeNodes();
        var query = GetQuery(methodOid, controlKey, filter, contextXpath, contextIdentity, procedure);
        var response = await _repository.Get<MTreeNodes>("api/method/treenodes?" + query);
        // A null response, or one flagged Error, leaves the new empty MTreeNodes as the result.
        if (response != null)
        {
            if (!response.Error)
            {
                treeNodes = response.Response;
            }
        }

        return treeNodes;
    }
    
    private string GetQuery(int methodOid, string controlKey, string filter, string contextXpath, string contextIdentity, string procedure)
    {
        _datosQuery = _datosQuery ?? new Dictionary<string, string>();
        
        // All six keys are rewritten on each call, so no value from an earlier call remains.
        _datosQuery["methodOid"] = methodOid.ToString();
        _datosQuery["controlKey"] = controlKey;
        _datosQuery["filter"] = filter;
        _datosQuery["contextXpath"] = contextXpath;
        _datosQuery["contextIdentity"] = contextIdentity;
        _datosQuery["procedure"] = procedure;
        
        // For example, methodOid 0, a null filter and contextIdentity "FALSE" are all dropped,
        // while controlKey "a b" is kept and encoded as "a+b".
        return string.Join("&", _datosQuery.Where(x =>  !_defaults.Contains((x.Value ?? "").ToLower())).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
    }
}
