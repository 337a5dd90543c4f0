using System;
using System.Collections.Generic;
using NativeRTCBridge;
using PlatformAbstraction;

namespace Remote.Tests
{
    /// <summary>
    /// The platform assembly the tests hand to PlatformManager (this assembly): a WebRTC manager
    /// over the native stand-in, and a keyboard and mouse simulator that records what it is asked.
    /// </summary>
    public class TestWebRTCManager : WebRTCManager
    {
        public override ManagedConductor GetWebRTCConductor(int micIndex, int speaker)
        {
            return new ManagedConductor(0, 0, 10, micIndex);
        }
    }

    public class RecordingKeyMouseSimulator : KeyMouseSimulator
    {
        public static readonly List<string> Events = new List<string>();

        private static void Record(string name, EventData e) { lock (Events) Events.Add(name + ":" + e.Key); }

        public override void SimulateKeyDown(EventData e) => Record("keydown", e);
        public override void SimulateKeyUp(EventData e) => Record("keyup", e);
        public override void MoveMouse(EventData e) => Record("move", e);
        public override void SimulateClick(EventData e) => Record("click", e);
        public override void SimulateMiddleDown(EventData e) => Record("middledown", e);
        public override void SimulateMiddleUp(EventData e) => Record("middleup", e);
        public override void SimulateMouseLeftDown(EventData e) => Record("leftdown", e);
        public override void SimulateMouseLeftUp(EventData e) => Record("leftup", e);
        public override void SimulateRightDown(EventData e) => Record("rightdown", e);
        public override void SimulateRightUp(EventData e) => Record("rightup", e);
        public override void SimulateWHEELMove(EventData e) => Record("wheel", e);
        public override void TryShiftKeyUp() { }
        public override void TryShiftKeyDown() { }
        public override void setShiftKeepLiveStartTime() { }
        public override void SimulateCtrlAltDelete() { }
        public override ushort[] MapJsKeyCodeToVirtualKey(string jsKey, string jsCode) => new ushort[0];
        public override float GetWindowScale(float realWith, int sourceIndex, int sourceType) => 1;
        public override bool CapsLockIsOn() => false;
        public override ShiftKeyState GetShiftKeyState() => default;
        public override int getScreenWidth() => 1280;
        public override int getScreenHeight() => 720;
        public override string GetCurrentCursor() => "";
        public override void reverseTheCapsLockState() { }
        public override Tuple<float, float> RePosition(Tuple<float, float> t, float RX, float RY) => t;
        public override void addClipboardWatcher(Action processCB) { }
        public override void removeClipboardWatcher() { }
        public override void DisableUserInput(bool bDisable) { }
    }
}
