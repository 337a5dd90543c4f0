/*
 * Declares an empty public class named Win32Hooks with no members.
 */
namespace SharedUI.MainUI;

public class Win32Hooks
{
}
