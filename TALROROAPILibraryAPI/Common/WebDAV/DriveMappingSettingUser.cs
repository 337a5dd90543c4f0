using System;

namespace TALRORO.Common.WebDAV
{
    /// <summary>
    /// Whom a drive entry of the mapping settings is for. The settings are sorted by this value,
    /// highest first, so the entries for one user or group claim a cloud folder before the plain ones.
    /// An entry with no user line is CLOUD; Default is the name the older settings code gives it.
    /// The history entries (a "MyHistory" line) are the ones the history list shows as Group_DummyFileExist,
    /// and the user's own mapped drives (User) that the settings code keeps in UserPathsToMap.
    /// </summary>
    public enum DriveMappingSettingUser
    {
        Default = 0,
        CLOUD = Default,
        User = CLOUD_HISTORY,
        TerminalServiceUsers = 2,
        UserAndTerminalServiceUsers = 3,
        WithStoredCredentials = 4,
        normal = 5,
        CLOUD_USERNAME = 6,
        CLOUD_SUBGROUP = 7,
        CLOUD_HISTORY = 8,
        Group_DummyFileExist = CLOUD_HISTORY,
    }
}
