using System.Collections.Generic;
using System.IO;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using Xunit;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;
using DirType = TALRORO.Common.WebDAV.DirInfo.DirType;

namespace CloudDrive.Tests
{
    /// <summary>The mapped-drive record (XMLHelper): &lt;cache&gt;/Data/&lt;customerID&gt;DriveRecord.xml and its .bak copy.</summary>
    [Collection("Drives")]
    public class DriveRecordTests
    {
        public DriveRecordTests()
        {
            CloudApiStandIn.Start();
            Singleton<APIUtil>.Instance.Logon("demo", "demo123");
        }

        private static DirInfo Drive(string letter, string name, string path)
        {
            return new DirInfo { driveLetter = letter, driveName = name, cloudPath = path, driveURL = "http://127.0.0.5:40962/" + path.TrimStart('\\'), driveType = DirType.WEBDAV, isEnabled = false };
        }

        [Fact]
        public void WrittenDrivesReadBackAndNamelessOnesAreDropped()
        {
            Assert.True(XMLHelper.WriteXML(new List<DirInfo> { Drive("Y", "Reports", "\\Reports"), Drive("X", "", "\\Other") }));

            List<DirInfo> read = XMLHelper.ReadXML();

            DirInfo y = Assert.Single(read);
            Assert.Equal(("Y", "Reports", "\\Reports", "http://127.0.0.5:40962/Reports"), (y.driveLetter, y.driveName, y.cloudPath, y.driveURL));
            Assert.Equal(DirType.WEBDAV, y.driveType);
            Assert.False(y.isEnabled);
            Assert.Equal(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString(), y.customerID);
        }

        [Fact]
        public void AMissingRecordIsReadFromItsBackup()
        {
            XMLHelper.WriteXML(new List<DirInfo> { Drive("W", "Team", "\\Team") });
            File.Delete(XMLHelper.XMLDataPath());

            DirInfo w = Assert.Single(XMLHelper.ReadXML());

            Assert.Equal("\\Team", w.cloudPath);
        }

        [Fact]
        public void TheTypeWebDAVAndAFalseInAnyCaseAreTaken()
        {
            string file = Path.Combine(TestApp.ConfigHome, "hand.xml");
            Directory.CreateDirectory(TestApp.ConfigHome);
            File.WriteAllText(file, "<Drives><Drive><DriveLetter>V</DriveLetter><DriveName>a</DriveName><DriveType>webdav</DriveType><IsEnabled>FALSE</IsEnabled></Drive>"
                + "<Drive><DriveLetter>U</DriveLetter><DriveName>b</DriveName><DriveType>WebDAV</DriveType></Drive></Drives>");

            List<DirInfo> read = XMLHelper.ReadXML(file);

            Assert.Equal((DirType.WEBDAV, false), (read[0].driveType, read[0].isEnabled));
            Assert.Equal((DirType.WEBDAV, true), (read[1].driveType, read[1].isEnabled));
        }

        [Fact]
        public void ADamagedRecordGivesNoDrivesRatherThanTheBackup()
        {
            XMLHelper.WriteXML(new List<DirInfo> { Drive("T", "Kept", "\\Kept") });
            File.WriteAllText(XMLHelper.XMLDataPath(), "<Drives><Drive>");

            Assert.Empty(XMLHelper.ReadXML());
        }
    }
}
