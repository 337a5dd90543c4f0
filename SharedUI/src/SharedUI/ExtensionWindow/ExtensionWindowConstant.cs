/*
 * Shared mutable static fields, not constants, so any code can reassign them at run time; defaults
 * are zero, 60, and false for both switches.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using PlatformAbstraction;

namespace SharedUI.ExtensionWindow
{
    public static class ExtensionWindowConstant
    {

        public static int ExtensionBorderWidth = 0;
        public static int TimerIntervalMilliseconds = 60;
        public static bool IsMovingAttachWindowWithExtesionPosition = false;

        /// <summary>
        /// 是否允許支持多個擴展窗口
        /// </summary>
        public static bool IsSupportMultipleExtensionWindows = false;
       

    }
}
