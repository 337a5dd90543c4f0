/*
 * Extends `AuthorizeView` so markup can pass a `Permissions` value instead of a policy name. Both
 * directions of the conversion go through `PolicyNameHelper` and the inherited `Policy` string.
 */
using Metis.WebUI.Shared.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace SharedUI.Shared;

public class FlexibleAuthorizeView : AuthorizeView
    {

        [Parameter]
        public Permissions Permissions
        {
            get
            {
                // With no policy set, `default` is returned instead of parsing an empty name.
                if (string.IsNullOrEmpty(Policy))
                { return default; }
                return PolicyNameHelper.GetPermissionsFrom(this.Policy);
            }
            set
            {
                Policy = PolicyNameHelper.GeneratePolicyNameFor(value);
            }
        }

    }
