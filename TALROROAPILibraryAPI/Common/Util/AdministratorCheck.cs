using System;

namespace TALRORO.Common.Util
{
    /// <summary>Whether this process runs with full rights: elevated administrator on Windows, root elsewhere.</summary>
    public static class AdministratorCheck
    {
        public static bool IsAdministrator()
        {
            return Environment.IsPrivilegedProcess;
        }
    }
}
