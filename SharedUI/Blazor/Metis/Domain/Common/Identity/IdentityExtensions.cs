using System.Security.Claims;
using System.Security.Principal;

namespace Metis.Domain.Common.Identity
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// The value of the identity's first claim of that type, or the default when it has none.
        /// </summary>
        public static T GetClaimValue<T>(this IIdentity identity, string claimType, T defaultValue = default)
        {
            var claim = (identity as ClaimsIdentity)?.FindFirst(claimType);
            return claim == null ? defaultValue : (T)Convert.ChangeType(claim.Value, typeof(T));
        }

        /// <summary>
        /// True for a member of the administrators group (role claim GROUP_ADMINISTRATORS).
        /// </summary>
        public static bool IsAdministratorUser(this ClaimsPrincipal user)
        {
            return user?.IsInRole("GROUP_ADMINISTRATORS") == true;
        }
    }
}
