/*
 * Records one finished transfer whose `FilePath` and `ToSavePath` are stored as Base64-encoded
 * UTF-8 text. The getters decode them, and the display properties choose which decoded path counts
 * as local or remote.
 */
using System;
using System.Text;

namespace BusinessLogic.WebRTC.Transfer.data
{
    public class TransHistoryTask
    {
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public string TransAction { get; set; }
        public string FilePath { get; set; }
        public string ToSavePath { get; set; }


        // 本地显示路径：Upload 使用 From 路径，其他使用 TargetDir
        public string LocalDisplayPath
        {
            get
            {
                // Only an exact match with the Upload enum name shows the source path locally. Any
                // other value, including null, shows the save path instead.
                return TransAction == data.TransAction.Upload.ToString() ? GetFilePath() : GetToSavePath();
            }
        }

        // 远程显示路径：Upload 使用 TargetDir，其他使用 From 路径
        public string RemoteDisplayPath
        {
            get
            {
                return TransAction == data.TransAction.Upload.ToString() ? GetToSavePath() : GetFilePath();
            }
        }
       
        public DateTime FinishTime { get; set; }

        public string GetFilePath()
        {
            try
            {               
                // For example, "L2E=" decodes to "/a". Malformed Base64 goes to the catch, which
                // logs to the console and returns an empty string, so the display properties get
                // "" instead of an exception.
                byte[] fileBytes = Convert.FromBase64String(FilePath);
                return Encoding.UTF8.GetString(fileBytes);
            }
            catch (FormatException ex)
            {
                // 处理编码格式错误
                Console.WriteLine("Failed to decode the file path: " + ex.Message);
                return string.Empty;
            }
        }

        public string GetToSavePath()
        {
            try
            {
                // Decodes the save path the same way, with the same empty-string result for
                // malformed Base64.
                byte[] fileBytes = Convert.FromBase64String(ToSavePath);
                return Encoding.UTF8.GetString(fileBytes);
            }
            catch (FormatException ex)
            {
                // 处理编码格式错误
                Console.WriteLine("Failed to decode the file path: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
