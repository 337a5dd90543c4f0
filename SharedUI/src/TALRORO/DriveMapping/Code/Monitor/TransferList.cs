using System.Xml.Serialization;
using System.Windows;
using System.Threading;

namespace TALRORO.DriveMapping.Code.Monitor
{
    /// <summary>
    /// This type has no members, so it holds no state or behavior.
    /// </summary>
    class TransferList
    {
    }
}
