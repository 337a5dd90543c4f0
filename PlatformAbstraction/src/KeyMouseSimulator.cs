using System;
using System.Linq;
using System.Security.Cryptography;

namespace PlatformAbstraction;

/// <summary>
/// Carries one raw input event. Coordinates are floats, and SourceIndex stays a string even though
/// GetWindowScale takes an int index.
/// </summary>
public class EventData
{
    public string EventType { get; set; }
    public string SubType { get; set; }

    public double Timestamp { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public float CW { get; set; }

    public float CH { get; set; }

    public float RW { get; set; }

    public float RH { get; set; }

    public string SourceType { get; set; }

    public string SourceIndex { get; set; }

    public string Key { get; set; }

    public string Code { get; set; }
}

/// <summary>
/// Simulates various form of inputs through the simulation of raw eventdata format.
/// </summary>
public abstract class KeyMouseSimulator
{
    /// <summary>
    /// Simulates a keyboard key DOWN.
    /// </summary>
    /// <param name="eventData">eventData.Key is a JavaScript KeyBoardEvent.Key name.
    /// </param>
    public abstract void SimulateKeyDown(EventData eventData);

    public abstract void SimulateKeyUp(EventData eventData);
    public abstract void TryShiftKeyUp();

    public abstract void TryShiftKeyDown();
    public abstract void setShiftKeepLiveStartTime();

    public abstract void SimulateCtrlAltDelete();

    public abstract void MoveMouse(EventData eventData);

    public abstract void SimulateClick(EventData eventData);

    public abstract void SimulateMiddleDown(EventData eventData);
    public abstract void SimulateMiddleUp(EventData eventData);

    public abstract void SimulateMouseLeftDown(EventData eventData);

    public abstract void SimulateMouseLeftUp(EventData eventData);
    public abstract void SimulateRightDown(EventData eventData);

    public abstract void SimulateRightUp(EventData eventData);

    public abstract void SimulateWHEELMove(EventData eventData);
    /// <summary>
    /// Maps a key from KeyBoardEvent.key, code in JavaScript to virtual key.
    /// </summary>
    /// <param name="jsKey">a JavaScript KeyBoardEvent.Key name.
    /// </param>
    /// <param name="jsCode">a JavaScript KeyBoardEvent.Code name.</param>
    public abstract UInt16[] MapJsKeyCodeToVirtualKey(string jsKey, string jsCode);

    /// <summary>
    /// Gets a scale value for a remote desktop coordinate.
    /// </summary>
    /// <param name="realWith">Remote desktop real width.</param>
    /// <param name="sourceIndex">Screen index.</param>
    /// <param name="sourceType">Source type.</param>
    public abstract float GetWindowScale(float realWith, int sourceIndex, int sourceType);

    public abstract bool CapsLockIsOn();

    public abstract ShiftKeyState GetShiftKeyState();

    public abstract int getScreenWidth();

    public abstract int getScreenHeight();

    public abstract string GetCurrentCursor();

    /// <summary>
    /// To reverse the caps lock state.
    /// </summary>
    public abstract void reverseTheCapsLockState();

    /// <summary>
    ///  Repositions coordinate with offset based on current screen.
    /// </summary>
    /// <param name="t">Current screen x, y coordinate.</param>
    /// <param name="RX">Remote desktop X offset.</param>
    /// <param name="RY">Remote desktop Y offset.</param>
    /// <returns>Returns new coordinate after repositioning.</returns>
    public abstract Tuple<float, float> RePosition(Tuple<float, float> t, float RX, float RY);

    public abstract void addClipboardWatcher(Action processCB);
    public abstract void removeClipboardWatcher();
    public abstract void DisableUserInput(bool bDisable);
    /// <summary>
    /// Returns an instance of subclass which have a default constructor.
    /// </summary>
    public static KeyMouseSimulator GetInstance()
    {
        // Each call returns a new instance. Use PlatformManager.GetKeyMouseSimulator for the
        // cached one.
        return PlatformManager.GetClassInstance<KeyMouseSimulator>();
    }

    /// <summary>
    /// True for uppercase letters and for the shifted symbols of a US-style layout. Digits,
    /// lowercase letters and unshifted punctuation return false, so 'A' and '?' need Shift but 'a'
    /// and '/' do not.
    /// </summary>
    public static bool IsShiftNeeded(char c)
    {
        // char.IsUpper covers non-ASCII uppercase too, so 'É' also counts as needing Shift.
        return char.IsUpper(c) || c=='!'||c=='@'||c=='#'||c=='$'||c=='%'||c=='^'||c=='&'||c=='*'||c=='('|| c==')' || c=='~' || c=='_' || c=='+' || c=='{' || c=='}' || c=='|' || c==':' || c=='"' || c=='<' || c=='>' || c=='?';
    }

    /// <summary>
    /// Only a single-character key can count as a letter, so multi-character names such as "Enter"
    /// or "Shift" return false. A null key throws on Length.
    /// </summary>
    public bool IsLetter(string key)
    {
        return key.Length == 1 && char.IsLetter(key[0]);
    }

    public bool IsUppercase(string key)
    {
        // The IsLetter check comes first, so key[0] is read only when the length is 1. An empty
        // string never indexes.
        return IsLetter(key) && char.IsUpper(key[0]);
    }

    public bool IsLowercase(string key)
    {
        return IsLetter(key) && char.IsLower(key[0]);
    }

}
