using System;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>A camera licence record.</summary>
    public class CameraLicenses
    {
        public string CameraID { get; set; }
        public string LicenseKeyID { get; set; }
        public string CameraLicenseKey { get; set; }
        public string CameraOrderID { get; set; }
        public string CameraName { get; set; }
        public string CameraUser { get; set; }
        public string CameraPWS { get; set; }
        public string HardwareID { get; set; }
        public DateTime Createtime { get; set; }
        public DateTime Modifytime { get; set; }
        /// <summary>1 = activated.</summary>
        public int Status { get; set; }
        public int Type { get; set; }
        public string Retention { get; set; }
        public string ImageResolution { get; set; }
        public int ImageFrequency { get; set; }
        public bool ImageIsMotiondetection { get; set; }
        public bool ImageIsFreePlan { get; set; }
        public string VideoResolution { get; set; }
        public double VideoFrequency { get; set; }
        public string VideoClipduration { get; set; }
        public bool VideoIsMotiondetection { get; set; }
        public bool VideoIsFreePlan { get; set; }
        public int Storetype { get; set; }
        public int UploadFrequency { get; set; }
    }

    public class CameraProperty
    {
        public string DESCR { get; set; }
        public string CameraID { get; set; }
        public string CameraUser { get; set; }
        public string CameraPWS { get; set; }
        public string Resolution { get; set; }
        public string Framerate { get; set; }
        public string Retention { get; set; }
        public string Motion { get; set; }
        public string LiveHost { get; set; }
        public DateTime LastUploadTime { get; set; }
        public string ServerTime { get; set; }
    }

    public class Category
    {
        public string CategoryID { get; set; }
    }

    public class PublishURL
    {
        public string SharedID { get; set; }
        public string PublishUrl { get; set; }
    }
}
