/*
 * Both's value 3 equals Left (1) combined bitwise with Right (2).
 */
namespace PlatformAbstraction;

public enum ShiftKeyState
{
    None = 0,
    Left = 1,
    Right = 2,
    Both = 3,
}
