/*
 * Collects aggregate transfer figures (download and upload speeds, remaining sizes and a remaining
 * file count) and turns them into a one-line status text. The speed setters record the current
 * time, and the getters report zero once three seconds pass without a new value, so stale speeds
 * drop out of the text and the estimate. GenerateTotalMessage reads those speeds, gets a
 * remaining-time string from CalculateEstimatedTime and assigns TotalMessage, which raises
 * PropertyChanged only when the text changes. Callers set the size, count and speed properties
 * first, then call GenerateTotalMessage.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BusinessLogic.WebRTC.Transfer.util
{
    public class TransParamsTotal : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double _speedDownload;
        private DateTime _lastDownloadUpdateTime;

        public double SpeedDownload
        {
            get
            {
                // A speed counts as stale three seconds after its last set: set 4 s ago, this
                // returns 0 whatever _speedDownload holds. Before any set, the timestamp is
                // DateTime.MinValue, so the getter returns 0.
                if(DateTime.Now - _lastDownloadUpdateTime > TimeSpan.FromSeconds(3))
                {
                    return 0;
                }
                else
                {
                    return _speedDownload;
                }
            }
            set
            {
                _speedDownload = value;
                _lastDownloadUpdateTime = DateTime.Now;
            }
        }

        private double _speedUpload;
        private DateTime _lastUploadUpdateTime;
        public double SpeedUpload
        {
            get
            {
                // Same three-second staleness rule as SpeedDownload, with its own timestamp.
                if(DateTime.Now - _lastUploadUpdateTime > TimeSpan.FromSeconds(3))
                {
                    return 0;
                }
                else
                {
                    return _speedUpload;
                }
            }
            set
            {
                _speedUpload = value;
                _lastUploadUpdateTime = DateTime.Now;
            }
        }
        /// <summary>
        /// TotalLeftSize only feeds the displayed size; the time estimate uses the UP_ and DOWN_
        /// values. None of these properties raise PropertyChanged.
        /// </summary>
        public double TotalLeftSize { get; set; } = 0;
        public double UP_TotalLeftSize { get; set; } = 0;
        public double DOWN_TotalLeftSize { get; set; } = 0;
        public int TotalLeftNum { get; set; } = 0;

        private string totalMsg = TransResource.TotalParamMsg;

        public string TotalMessage
        {
            get
            {
                return this.totalMsg;
            }
            set
            {
                // Skipping equal text keeps listeners from being notified when nothing changed.
                if(!this.totalMsg.Equals(value))
                {
                    this.totalMsg = value;
                    OnPropertyChanged();
                }

            }
        }

        public void GenerateTotalMessage()
        {
            string estimatedTime = CalculateEstimatedTime();
            // A null for a zero or stale speed lets the branches below leave that direction out of
            // the text.
            string speedDownload = SpeedDownload > 0 ? TransUtils.FormatSpeed(SpeedDownload) : null;
            string speedUpload = SpeedUpload > 0 ? TransUtils.FormatSpeed(SpeedUpload) : null;
            string leftSize = TransUtils.FormatSize(TotalLeftSize);

            // 构建速度信息字符串
            string speedInfo = "";
            if(!string.IsNullOrEmpty(speedDownload) && !string.IsNullOrEmpty(speedUpload))
            {
                speedInfo = $"Download Speed: {speedDownload}, Upload Speed: {speedUpload}, ";
            }
            else if(!string.IsNullOrEmpty(speedDownload))
            {
                speedInfo = $"Download Speed: {speedDownload}, ";
            }
            else if(!string.IsNullOrEmpty(speedUpload))
            {
                speedInfo = $"Upload Speed: {speedUpload}, ";
            }

            // speedInfo is either empty or ends in ", ", so the parts join without a doubled
            // separator.
            TotalMessage = $"Estimated time left: {estimatedTime}, {speedInfo}" +
                                      $"Left files: {TotalLeftNum}, " +
                                      $"Left size: {leftSize}.";
        }

        private string CalculateEstimatedTime()
        {
            // With both directions active, the slower one sets the estimate: 1000 left at 100/s
            // down is 10 s, and 600 left at 20/s up is 30 s, so 30 s is shown.
            if(SpeedDownload > 0 && SpeedUpload > 0)
            {
                var downloadTime = DOWN_TotalLeftSize / SpeedDownload;
                var uploadTime = UP_TotalLeftSize / SpeedUpload;
                return TransUtils.FormatAsHHMMSS((int)Math.Round(Math.Max(downloadTime, uploadTime)));
            }
            else if(SpeedDownload > 0)
            {
                return TransUtils.FormatAsHHMMSS((int)Math.Round(DOWN_TotalLeftSize / SpeedDownload));
            }
            else if(SpeedUpload > 0)
            {
                return TransUtils.FormatAsHHMMSS((int)Math.Round(UP_TotalLeftSize / SpeedUpload));
            }
            // Reached when neither speed is above zero, including when both have gone stale.
            return "Waiting for transfer";
        }
    }


}
