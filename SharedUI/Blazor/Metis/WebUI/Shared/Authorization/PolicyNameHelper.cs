namespace Metis.WebUI.Shared.Authorization
{
    /// <summary>
    /// Permissions an authorize view asks for, as flags.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        None = 0
    }

    /// <summary>
    /// Writes permissions into a policy name and reads them back ("Permissions:{flags}").
    /// </summary>
    public static class PolicyNameHelper
    {
        public const string Prefix = "Permissions:";

        public static string GeneratePolicyNameFor(Permissions permissions)
        {
            return $"{Prefix}{(int)permissions}";
        }

        public static Permissions GetPermissionsFrom(string policyName)
        {
            return policyName != null && policyName.StartsWith(Prefix) && int.TryParse(policyName.Substring(Prefix.Length), out var value)
                ? (Permissions)value
                : Permissions.None;
        }
    }
}
