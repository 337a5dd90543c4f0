/*
 * Tracks one file's send or receive progress: total length, resume offset, bytes done and a
 * time-window speed sample per block. refresh turns these into a rounded percentage, limits how
 * often a report is allowed, and fills speed and time-left text for display.
 */
using BusinessLogic.WebRTC.Transfer.data;
using System;

namespace BusinessLogic.WebRTC.Transfer.util
{
    //File sending/receiving task-associated object
    public class TransferingParams
    {
        public double progressPercent = 0;


        TimeWindowSpeedCalculator timeWindowSpeed = new TimeWindowSpeedCalculator();

        private long fileLength = 0; //total file length
        private long finishedLength = 0;//received or sent bytes length
        /// <summary>
        /// Resume offset; getReceivedLenth subtracts it so only bytes moved in this session count.
        /// </summary>
        private long startPos = 0;
        private bool PostedOnce = false;

        private DateTime TransStartTime = DateTime.Now;

        private double _lastReportedProgress = 0;
        private DateTime _lastRefreshTime = DateTime.MinValue;

        public void setTransTotalLength(long _fileLength) //record total files length needed to transfer
        {
            this.fileLength = _fileLength;
        }
        public long getStartPos()
        {
            return startPos;
        }
        public long getReceivedLenth()
        {
            return (finishedLength - startPos);
        }
        public long getTotalFinished()
        {
            return finishedLength;
        }
        /// <summary>
        /// Sets bytes done to the offset as well, so progress resumes from there instead of from 0.
        /// </summary>
        public void setBeginPos(long start)
        {
            startPos = start;
            finishedLength = start;
        }
        /// <summary>
        /// Each block is also fed to the speed calculator, so refresh's speed reflects only blocks
        /// within its time window.
        /// </summary>
        public void transferedLength(long block)
        {
            finishedLength += block;
            this.timeWindowSpeed.AddSample(block);
        }
        /// <summary>
        /// A zero-length file counts as finished right away.
        /// </summary>
        public bool IsReachFileEnd()
        {
            if (finishedLength >= fileLength)
                return true;
            return false;
        }
        public string speedStr = "";
        public string leftTimeStr = "";
        /// <summary>
        /// Returns true when the caller should report. forced 100% always reports; otherwise a
        /// report needs a change of at least 1.0 point or 3 s since the last one, or, after the
        /// first report, 1 s; the first call always passes because the last time starts at
        /// MinValue.
        /// </summary>
        public bool refresh(bool force100Percent)//Refresh transmission progress and control the frequency of refresh jump
        {
            //Calculate progress%
            if (force100Percent)
            {
                progressPercent = 100;
            }
            else if (fileLength == 0)
            {
                progressPercent = 0;
            }
            else
            {
                // Example: 512 of 2048 bytes gives 25.0; the cap keeps bytes beyond the total from
                // showing over 100.
                progressPercent = Math.Min(100, finishedLength * 100.0 / fileLength);
                progressPercent = Math.Round(progressPercent, 1);
            }

            //Control the update frequency of progress percentage changes （≥1%） and refresh time （≥1s）
            if (!force100Percent)
            {
                if (!(Math.Abs(progressPercent - _lastReportedProgress) >= 1.0 || (DateTime.Now - _lastRefreshTime).TotalSeconds >= 3))
                {
                    if (!PostedOnce || !((DateTime.Now - _lastRefreshTime).TotalSeconds >= 1))
                        return false;
                }
            }

            PostedOnce = true;

            // A non-forced 100% returns true without updating the last values or the speed text,
            // so the forced call can report the final state.
            if (!force100Percent && (progressPercent >= 100))
                return true;


            _lastReportedProgress = progressPercent;
            _lastRefreshTime = DateTime.Now;

            //Speed real-time calculation
            double elapsedMs = (DateTime.Now - TransStartTime).TotalMilliseconds;
            {
                double realtimeSpeedBytesPerSec = timeWindowSpeed.GetSpeed();
                speedStr = TransUtils.FormatSpeed(realtimeSpeedBytesPerSec);

                //Estimated remaining time
                double speedBytesPerSec = realtimeSpeedBytesPerSec;
                if (speedBytesPerSec > 0)
                {
                    //Estimate the time required to complete the transmission based on the length of the remaining part and the velocity
                    int leftTimeSeconds = (int)Math.Round((double)((fileLength - finishedLength) / speedBytesPerSec));
                    leftTimeStr = TransUtils.FormatAsHHMMSS(leftTimeSeconds);
                }
            }
      
            return true;
        }
    }
}
