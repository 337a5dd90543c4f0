namespace BusinessLogic.WebRTC.BlackHole
{
    /// <summary>
    /// A desktop area masked out of what viewers see (the permission window itself), with the
    /// size of the screen it lies on.
    /// </summary>
    public class BlackHoleRect
    {
        public double X, Y, Width, Height, ScreenWidth, ScreenHeight;

        public BlackHoleRect(double x, double y, double width, double height, double screenWidth, double screenHeight)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
        }
    }
}
