using System.Linq;
using Avalonia.Headless.XUnit;
using DataContract.Command;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>The transfer balloon's list (BalloonListItem): the proxy's updates of one transfer share its row.</summary>
    public class DriveTransferMonitorTests
    {
        private static TransferItem Upload(string id, double percent)
        {
            return new TransferItem { TransferItemID = id, Action = TransferAction.Upload, ObjName = id + ".txt", ObjPath = "\\Docs\\" + id + ".txt", ObjSize = 100, Precentage = percent };
        }

        [AvaloniaFact]
        public void AnUpdateRefreshesItsTransfersRowAndANewTransferGetsItsOwn()
        {
            var list = new BalloonListItem();

            list.CountAdd(Upload("a", 40));
            list.CountAdd(Upload("a", 80));
            list.CountAdd(Upload("b", 10));

            var rows = list.ItemsSource.Cast<BalloonDataItem>().ToList();
            Assert.Equal(new[] { "b", "a" }, rows.Select(r => r._listItem.TransferItemID));
            Assert.Equal(80, rows[1]._listItem.Precentage);
        }
    }
}
