using Avalonia.Controls;
using DataContract.Command;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// One row of the transfer balloon (BalloonListItem). The list finds a row by the
    /// TransferItemID of _listItem, stores a newer item in _listItem and calls LoadData to redraw it.
    /// </summary>
    public class BalloonDataItem : UserControl
    {
        public TransferItem _listItem;

        public virtual void LoadData()
        {
        }
    }
}
