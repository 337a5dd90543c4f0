/*
 * Holds one file or folder transfer as a bindable record: paths, peer IDs, sizes and the direction
 * stored as a TransAction name, plus status, progress, size, speed, remaining time and error text
 * that raise PropertyChanged when they change. The twelve-argument constructor stores both paths
 * as Base64 of their UTF-8 bytes, and GetFilePath and GetToSavePath turn them back into text. The
 * copy constructor backs Clone, and XmlIgnore marks the members an XmlSerializer leaves out when
 * it writes a task.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;

namespace BusinessLogic.WebRTC.Transfer.data
{
    public class TransferTask : INotifyPropertyChanged , ICloneable
    {
        //属性发生变化时，设置 PropertyChanged 属性
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Falls back to the caller's member name when no name is given; the setters below still
        /// pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //代表正在传输的文件路径或文夹径路径，
        public string FilePath { get; set; }
        public string ToSavePath { get; set; }      

        /// <summary>
        /// Picks the path on this machine by direction: the source FilePath for an Upload,
        /// otherwise the ToSavePath target. It returns the stored string as is, so for tasks built
        /// with the twelve-argument constructor it is still Base64 text.
        /// </summary>
        public string LocalDisplayPath
        {
            get
            {
                if (TransAction == data.TransAction.Upload.ToString())
                {
                    return FilePath;
                }else
                {
                    return ToSavePath;
                }
            }
        }

        /// <summary>
        /// Mirror of LocalDisplayPath: ToSavePath for an Upload, FilePath for every other
        /// TransAction value, null included.
        /// </summary>
        public string RemoteDisplayPath
        {
            get
            {
                if (TransAction == data.TransAction.Upload.ToString())
                {
                    return ToSavePath;
                }
                else
                {
                    return FilePath;
                }
            }
        }

        public short TransTaskID { get; set; }

        [XmlIgnore]
        public byte RunningID { get; set; }
        public string FileID { get; set; }

        public string SendID { get; set; }

        public string ReceiverID { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        public string FileName { get; set; }
        public long FileLength { get; set; }

        [XmlIgnore]
        public long FileBlockNum { get; set; }

        public string TransAction { get; set; }
        public bool IsFile { get; set; }

        /// <summary>
        /// Starts at -1 rather than zero until something assigns a code.
        /// </summary>
        public int ErrorCode { get; set; } = -1;

        public string beLongID { get; set; }

        /// <summary>
        /// Kept as the enum name string rather than the enum itself; a new task starts as Waiting.
        /// </summary>
        private string transStatus = TaskStatus.Waiting.ToString();
        public string TransStatus
        {
            get => transStatus;
            set
            {
                // Only a real change raises PropertyChanged, so repeating the same status stays
                // silent.
                if (transStatus != value)
                {
                    transStatus = value;
                    OnPropertyChanged(nameof(TransStatus));
                }
            }
        }

        private string errorMsg = "";
        [XmlIgnore]
        public string ErrorMsg
        {
            get => errorMsg;
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    OnPropertyChanged(nameof(ErrorMsg));
                }
            }
        }
        private double _progress = 0;
        public double Progress
        {
            get => _progress;
            set
            {
                // Exact double comparison: any difference, however small, raises a notification.
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        private string size = "";
        public string Size
        {
            get => size;
            set
            {
                if (size != value)
                {
                    size = value;
                    OnPropertyChanged(nameof(Size));
                }
            }
        }
           
        private string speed= "";
        [XmlIgnore]
        public string Speed
        {
            get
            {
                // A stored "0 B/s" reads back as an empty string, so a zero rate shows as blank;
                // the setter still compares against the raw stored value.
                if (speed.Equals("0 B/s"))
                {
                    return "";
                }
                else
                {
                    return speed;
                }
            }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    OnPropertyChanged(nameof(Speed));
                }
            }
        }

        private string leftTime = "";
        [XmlIgnore]
        public string LeftTime
        {
            get => leftTime;
            set
            {
                if (leftTime != value)
                {
                    leftTime = value;
                    OnPropertyChanged(nameof(LeftTime));
                }
            }
        }

        /// <summary>
        /// 这里重新构造一个文件传输任务，改变对象的引用
        /// </summary>
        public TransferTask()
        {
        }
        /// <summary>
        /// 这里重新构造一个文件传输任务，改变对象的引用
        /// </summary>
        public TransferTask(string mFilePath, string name, short taskId, string mToSavePath,
            string mSendID, string mReceiverID, string mFileId, TransAction mTransAction, bool mIsFile, string mSizeStr,
            long fLength, string mBeLongDeviceID)
        {
            // Both paths are stored as Base64 of their UTF-8 bytes, e.g. "a" becomes "YQ=="; a
            // null path makes GetBytes throw ArgumentNullException here.
            mFilePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(mFilePath));
            mToSavePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(mToSavePath));


            FilePath = mFilePath;
            FileName = name;
            TransTaskID = taskId;
            ToSavePath = mToSavePath;
            SendID = mSendID;
            ReceiverID = mReceiverID;
            FileID = mFileId;
            TransAction = mTransAction.ToString();
            IsFile = mIsFile;
            Size = mSizeStr;
            FileLength = fLength;
            beLongID = mBeLongDeviceID;
        }

        /// <summary>
        /// 这里重新构造一个文件传输任务，改变对象的引用
        /// </summary>
        public TransferTask(TransferTask original)
        {
            FilePath = original.FilePath;
            ToSavePath = original.ToSavePath;
            TransTaskID = original.TransTaskID;
            RunningID = original.RunningID;
            FileID = original.FileID;
            SendID = original.SendID;
            ReceiverID = original.ReceiverID;
            Description = original.Description;
            FileName = original.FileName;
            FileLength = original.FileLength;
            FileBlockNum = original.FileBlockNum;
            TransAction = original.TransAction;
            IsFile = original.IsFile;
            beLongID = original.beLongID;

            // State is copied through the backing fields, so no PropertyChanged fires, and the
            // copy starts with no subscribers of its own.
            transStatus = original.transStatus;
            ErrorCode = original.ErrorCode;
            errorMsg = original.errorMsg;
            _progress = original._progress;
            size = original.size;
            speed = original.speed;
            leftTime = original.leftTime;
        }

        /// <summary>
        /// Builds the copy through the copy constructor; the strings are shared but immutable, so
        /// later changes to the clone leave the original untouched.
        /// </summary>
        public object Clone()
        {
            return new TransferTask(this);
        }

        public string GetFilePath()
        {
            try
            {
                // Reverses the constructor's encoding; text that is not valid Base64 is logged to
                // the console and yields an empty string, while a null FilePath throws
                // ArgumentNullException, which this catch does not handle.
                byte[] data = Convert.FromBase64String(FilePath);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException ex)
            {
                Console.WriteLine("Failed to decode the file path: " + ex.Message);
                return string.Empty;
            }
        }

        public string GetToSavePath()
        {
            try
            {
                // Same decoding for the save path, with the same empty-string result on bad
                // Base64.
                byte[] data = Convert.FromBase64String(ToSavePath);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException ex)
            {
                Console.WriteLine("Failed to decode the file path: " + ex.Message);
                return string.Empty;
            }
        }

        public string GetTaskUniqueCode()
        {
            // Joins the stored paths and direction with underscores, e.g. "YQ==", "Yg==" and
            // "Upload" give "YQ==_Yg==_Upload"; Base64 never contains an underscore, so for
            // encoded paths the separators cannot be mistaken for path text.
            return FilePath + "_" + ToSavePath + "_" + TransAction;
        }

    }
}
