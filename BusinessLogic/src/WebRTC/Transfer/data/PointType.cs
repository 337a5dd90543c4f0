namespace BusinessLogic.WebRTC.Transfer.data
{
    /// <summary>The side of a transfer a point plays.</summary>
    public enum PointType
    {
        SENDER,
        RECEIVER
    }

    /// <summary>Whose point it is: the controlled device, the viewer, the relay server or this machine.</summary>
    public enum PointBelongType
    {
        CONTROLED,
        VIEWER,
        Server,
        Local
    }
}
