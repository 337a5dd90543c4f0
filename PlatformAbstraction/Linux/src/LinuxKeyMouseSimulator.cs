using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace PlatformAbstraction.Linux;

/// <summary>
/// Remote keyboard and mouse input on an X11 desktop through the XTEST extension (libXtst), and a
/// clipboard watcher that polls the clipboard text (TextCopy, which needs xsel). Pointer positions
/// arrive in the viewer's picture (X, Y within CW x CH) and are scaled to the shared source: the
/// screen, or the application window that SourceType/SourceIndex name. A JavaScript key
/// name becomes an X keysym: printable characters are their own keysym (Unicode ones 0x01000000 +
/// code point), named keys go through KeyNames.
/// </summary>
public class LinuxKeyMouseSimulator : KeyMouseSimulator
{
    private const string X11 = "libX11.so.6";
    private const string Xtst = "libXtst.so.6";

    [DllImport(X11)] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport(X11)] private static extern int XDefaultScreen(IntPtr display);
    [DllImport(X11)] private static extern int XDisplayWidth(IntPtr display, int screen);
    [DllImport(X11)] private static extern int XDisplayHeight(IntPtr display, int screen);
    [DllImport(X11)] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
    [DllImport(X11)] private static extern int XFlush(IntPtr display);
    [DllImport(X11)] private static extern int XkbGetIndicatorState(IntPtr display, uint deviceSpec, out uint state);
    [DllImport(Xtst)] private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
    [DllImport(Xtst)] private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);
    [DllImport(Xtst)] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);

    private const uint XkbUseCoreKbd = 0x100;
    private const int ShiftL = 0xffe1, ShiftR = 0xffe2, CapsLock = 0xffe5;

    private static readonly Dictionary<string, int> KeyNames = new Dictionary<string, int>
    {
        { "Enter", 0xff0d }, { "Backspace", 0xff08 }, { "Tab", 0xff09 }, { "Escape", 0xff1b }, { "Delete", 0xffff },
        { "Insert", 0xff63 }, { "Home", 0xff50 }, { "End", 0xff57 }, { "PageUp", 0xff55 }, { "PageDown", 0xff56 },
        { "ArrowLeft", 0xff51 }, { "ArrowUp", 0xff52 }, { "ArrowRight", 0xff53 }, { "ArrowDown", 0xff54 },
        { "Shift", ShiftL }, { "Control", 0xffe3 }, { "Alt", 0xffe9 }, { "Meta", 0xffeb }, { "CapsLock", CapsLock },
        { "ContextMenu", 0xff67 }, { "PrintScreen", 0xff61 }, { "Pause", 0xff13 }, { "NumLock", 0xff7f }, { "ScrollLock", 0xff14 },
    };

    private static readonly object _locker = new object();
    private static IntPtr _display;
    private static Timer _clipboardTimer;
    private static string _lastClipboard;
    private readonly HashSet<int> _shiftDown = new HashSet<int>();
    private DateTime _shiftKeepLiveStart = DateTime.MinValue;

    private static IntPtr Display
    {
        get
        {
            lock (_locker)
            {
                if (_display == IntPtr.Zero)
                    _display = XOpenDisplay(IntPtr.Zero);
                return _display;
            }
        }
    }

    public override void SimulateKeyDown(EventData eventData) => Key(eventData, true);
    public override void SimulateKeyUp(EventData eventData) => Key(eventData, false);

    private void Key(EventData eventData, bool down)
    {
        UInt16[] keys = MapJsKeyCodeToVirtualKey(eventData.Key, eventData.Code);
        if (keys.Length == 0 || Display == IntPtr.Zero)
            return;
        int keysym = keys[0] | (keys.Length > 1 ? keys[1] << 16 : 0);
        if (keysym == ShiftL || keysym == ShiftR)
        {
            if (down) _shiftDown.Add(keysym); else _shiftDown.Remove(keysym);
        }
        // A shifted character typed while no Shift is held gets one around it.
        bool addShift = down && eventData.Key?.Length == 1 && IsShiftNeeded(eventData.Key[0]) && _shiftDown.Count == 0;
        if (addShift) SendKey(ShiftL, true);
        SendKey(keysym, down);
        if (addShift) SendKey(ShiftL, false);
        XFlush(Display);
    }

    private static void SendKey(int keysym, bool down)
    {
        byte keycode = XKeysymToKeycode(Display, (IntPtr)keysym);
        if (keycode != 0)
            XTestFakeKeyEvent(Display, keycode, down, 0);
    }

    public override void TryShiftKeyUp()
    {
        foreach (int shift in _shiftDown)
            SendKey(shift, false);
        _shiftDown.Clear();
        XFlush(Display);
    }

    public override void TryShiftKeyDown()
    {
        if (_shiftDown.Add(ShiftL))
        {
            SendKey(ShiftL, true);
            XFlush(Display);
        }
    }

    public override void setShiftKeepLiveStartTime() => _shiftKeepLiveStart = DateTime.Now;

    /// <summary>Ctrl+Alt+Del has no meaning on an X11 desktop.</summary>
    public override void SimulateCtrlAltDelete() { }

    public override void MoveMouse(EventData eventData)
    {
        if (Display == IntPtr.Zero)
            return;
        AppWindowManager.RECT area = SourceArea(eventData.SourceType, eventData.SourceIndex);
        float x = eventData.CW > 0 ? eventData.X * (area.Right - area.Left) / eventData.CW : eventData.X;
        float y = eventData.CH > 0 ? eventData.Y * (area.Bottom - area.Top) / eventData.CH : eventData.Y;
        Tuple<float, float> point = RePosition(Tuple.Create(x, y), area.Left, area.Top);
        XTestFakeMotionEvent(Display, XDefaultScreen(Display), (int)point.Item1, (int)point.Item2, 0);
        XFlush(Display);
    }

    /// <summary>The shared source's area on the X screen: an application window (source type 1, its X window id as index) or the whole screen.</summary>
    private AppWindowManager.RECT SourceArea(string sourceType, string sourceIndex)
    {
        if (sourceType == "1" && long.TryParse(sourceIndex, out long id) && new LinuxAppWindowManager().GetWindowAsRect((IntPtr)id, out AppWindowManager.RECT window))
            return window;
        return new AppWindowManager.RECT { Right = getScreenWidth(), Bottom = getScreenHeight() };
    }

    private void Button(EventData eventData, uint button, bool down)
    {
        MoveMouse(eventData);
        if (Display == IntPtr.Zero)
            return;
        XTestFakeButtonEvent(Display, button, down, 0);
        XFlush(Display);
    }

    public override void SimulateClick(EventData eventData)
    {
        Button(eventData, 1, true);
        Button(eventData, 1, false);
    }

    public override void SimulateMiddleDown(EventData eventData) => Button(eventData, 2, true);
    public override void SimulateMiddleUp(EventData eventData) => Button(eventData, 2, false);
    public override void SimulateMouseLeftDown(EventData eventData) => Button(eventData, 1, true);
    public override void SimulateMouseLeftUp(EventData eventData) => Button(eventData, 1, false);
    public override void SimulateRightDown(EventData eventData) => Button(eventData, 3, true);
    public override void SimulateRightUp(EventData eventData) => Button(eventData, 3, false);

    /// <summary>X scrolls with buttons 4 (up) and 5 (down); the wheel's delta sign rides in SubType or Y.</summary>
    public override void SimulateWHEELMove(EventData eventData)
    {
        bool up = eventData.SubType == "up" || (eventData.SubType != "down" && eventData.Y < 0);
        Button(eventData, up ? 4u : 5u, true);
        Button(eventData, up ? 4u : 5u, false);
    }

    /// <summary>The X keysym of the key, low 16 bits first (a Unicode keysym needs both words); empty when there is none.</summary>
    public override UInt16[] MapJsKeyCodeToVirtualKey(string jsKey, string jsCode)
    {
        int keysym;
        if (string.IsNullOrEmpty(jsKey))
            return Array.Empty<UInt16>();
        if (KeyNames.TryGetValue(jsKey, out keysym))
        {
            if (jsKey == "Shift" && jsCode == "ShiftRight") keysym = ShiftR;
        }
        else if (jsKey.Length > 1 && jsKey[0] == 'F' && int.TryParse(jsKey.Substring(1), out int f) && f >= 1 && f <= 24)
            keysym = 0xffbe + f - 1;
        else if (jsKey.Length == 1)
            keysym = jsKey[0] < 0x100 ? char.ToLowerInvariant(jsKey[0]) : 0x01000000 | jsKey[0];
        else
            return Array.Empty<UInt16>();
        return new[] { (UInt16)(keysym & 0xffff), (UInt16)(keysym >> 16) };
    }

    public override float GetWindowScale(float realWith, int sourceIndex, int sourceType)
    {
        AppWindowManager.RECT area = SourceArea(sourceType.ToString(), sourceIndex.ToString());
        return area.Right > area.Left ? realWith / (area.Right - area.Left) : 1;
    }

    public override bool CapsLockIsOn()
    {
        // Status 0 (Success); bit 0 of the indicators is Caps Lock.
        return Display != IntPtr.Zero && XkbGetIndicatorState(Display, XkbUseCoreKbd, out uint state) == 0 && (state & 1) != 0;
    }

    public override ShiftKeyState GetShiftKeyState()
    {
        return (_shiftDown.Contains(ShiftL) ? ShiftKeyState.Left : ShiftKeyState.None) | (_shiftDown.Contains(ShiftR) ? ShiftKeyState.Right : ShiftKeyState.None);
    }

    public override int getScreenWidth() => Display == IntPtr.Zero ? 0 : XDisplayWidth(Display, XDefaultScreen(Display));
    public override int getScreenHeight() => Display == IntPtr.Zero ? 0 : XDisplayHeight(Display, XDefaultScreen(Display));

    public override string GetCurrentCursor() => "default";

    public override void reverseTheCapsLockState()
    {
        SendKey(CapsLock, true);
        SendKey(CapsLock, false);
        XFlush(Display);
    }

    public override Tuple<float, float> RePosition(Tuple<float, float> t, float RX, float RY)
    {
        return Tuple.Create(t.Item1 + RX, t.Item2 + RY);
    }

    /// <summary>Calls processCB each time the clipboard text changes (polled every second).</summary>
    public override void addClipboardWatcher(Action processCB)
    {
        removeClipboardWatcher();
        _clipboardTimer = new Timer(_ =>
        {
            try
            {
                string text = TextCopy.ClipboardService.GetText();
                if (text != _lastClipboard)
                {
                    bool first = _lastClipboard == null;
                    _lastClipboard = text;
                    if (!first)
                        processCB?.Invoke();
                }
            }
            catch (Exception)
            {
                // No clipboard tool (xsel) on this machine: nothing is watched.
            }
        }, null, 0, 1000);
    }

    public override void removeClipboardWatcher()
    {
        _clipboardTimer?.Dispose();
        _clipboardTimer = null;
    }

    /// <summary>X11 offers no way to lock out the local keyboard and mouse for another client.</summary>
    public override void DisableUserInput(bool bDisable) { }
}
