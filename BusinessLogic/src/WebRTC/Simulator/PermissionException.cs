/*
 * Declares an exception type that adds no message or data beyond Exception.
 */
namespace BusinessLogic.WebRTC.Simulator
{
    public class PermissionException : Exception
    {
        public PermissionException()
        {
        }
    }
}
