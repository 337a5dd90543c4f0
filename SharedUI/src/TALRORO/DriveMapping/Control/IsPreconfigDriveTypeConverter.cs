using System;
using System.Globalization;
using Avalonia.Data.Converters;
using TALRORO.Common.WebDAV;

namespace TALRORO.DriveMapping.Control
{
    /// <summary>
    /// True for a drive the cloud settings assign to a user, subgroup or history (a team drive),
    /// which the drive list marks as such; false for any other value.
    /// </summary>
    public class IsPreconfigDriveTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DriveMappingSettingUser userType)
            {
                return userType == DriveMappingSettingUser.CLOUD_USERNAME
                    || userType == DriveMappingSettingUser.CLOUD_SUBGROUP
                    || userType == DriveMappingSettingUser.CLOUD_HISTORY;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
