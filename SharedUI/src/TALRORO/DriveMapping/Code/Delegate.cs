using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.DriveMapping.Code.WebDAV;

namespace TALRORO.DriveMapping.Code.Delegate
{
    /// <summary>Hands a finished browser step's result (e.g. the two-factor page) to its caller.</summary>
    public delegate void TransferDelegate(FuncResult<bool> result);

    /// <summary>A drive item tells its list that disconnecting ended, with the message to show.</summary>
    public delegate void FinishDiconnectDelegate(object sender, string message);

    /// <summary>A drive item tells its list which drive to repair; null when none matched.</summary>
    public delegate void FinishRepairDelegate(object sender, DirInfo drive);
}
