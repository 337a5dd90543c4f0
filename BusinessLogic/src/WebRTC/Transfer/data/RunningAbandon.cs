/*
 * Groups a task ID, a point type and a running ID, which are set through the constructor and
 * stored in public writable fields.
 */
namespace BusinessLogic.WebRTC.Transfer.data
{
    public class RunningAbandon
    {
        public short TaskID;
        public PointType mPointType;
        public byte RunnningID;

        public RunningAbandon(short taskId, PointType pointType, byte runnningID)
        {
            this.TaskID = taskId;
            this.mPointType = pointType;
            this.RunnningID = runnningID;
        }
    }
}
