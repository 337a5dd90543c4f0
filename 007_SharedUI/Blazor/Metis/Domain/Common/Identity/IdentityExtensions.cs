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
    }
}
