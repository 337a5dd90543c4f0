using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NativeRTCBridge
{
  /// <summary>Result of a device permission check or request.</summary>
  public enum PermResult
  {
    NO_PERM = 0,
    HAS_PERM = 1
  }

  /// <summary>The devices whose use the OS may have to allow.</summary>
  public enum PermDeviceType
  {
    CAMERA = 0,
    MICROPHONE = 1,
    SCREEN = 2
  }

  /// <summary>
  /// The C entry points of the native WebRTC library (NativeRTC: NativeRTC.dll, libNativeRTC.so,
  /// libNativeRTC.dylib) that ManagedConductor calls. Strings cross as UTF-8; a conductor is an
  /// opaque pointer that Destroy releases.
  /// </summary>
  public static class NativeInterop
  {
    private const string LibName = "NativeRTC";

    /// <summary>The native conductor; released with Destroy once no managed conductor holds it.</summary>
    public class ConductorHandle : SafeHandle
    {
      public ConductorHandle() : base(IntPtr.Zero, true) { }

      public override bool IsInvalid => handle == IntPtr.Zero;

      protected override bool ReleaseHandle()
      {
        Destroy(handle);
        return true;
      }
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IceCandidateCallback(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp_mid, int sdp_mlineindex, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SuccessAnswerCallback(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SuccessOfferCallback(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FailureCallback(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string error);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataMessageCallback(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string msg);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BinaryMessageCallback(IntPtr context, IntPtr data, int size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectionChangedCallback(IntPtr context, int type, int newValue);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void VideoSourceChangedCallback(IntPtr context, int chgOldType, int chgNewType, int srcType, int srcIndex);
    /// <summary>A frame of the remote side's video as width * height BGRA pixels.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteFrameCallback(IntPtr context, IntPtr bgra, int width, int height);

    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern ConductorHandle Create(int videoIndex, int videoType, int videoCaptureFps, int audioDeviceIndex);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void Destroy(IntPtr conductor);

    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool InitializePeerConnection(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CreateOffer(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ProcessMessages(ConductorHandle conductor, int delay);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void OnOfferReply(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string type, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void OnOfferRequest(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool AddIceCandidate(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp_mid, int sdp_mlineindex, [MarshalAs(UnmanagedType.LPUTF8Str)] string sdp);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void AddServerConfig(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string uri, [MarshalAs(UnmanagedType.LPUTF8Str)] string username, [MarshalAs(UnmanagedType.LPUTF8Str)] string password);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void Stop(ConductorHandle conductor);

    // Data channel
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CreateDataChannel(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string label);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool IsDataChannelOpen(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong GetDataChannelBufferedAmount(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void DataChannelSendText(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string text);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void DataChannelSendData(ConductorHandle conductor, byte[] data, int length);

    // Video
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetVideoCapturer(ConductorHandle conductor, int width, int height, int captureFps, [MarshalAs(UnmanagedType.I1)] bool barcodeEnabled);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VideoCapturerI420Buffer(ConductorHandle conductor, int w, int h);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void PushFrame(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void PushFrameData(ConductorHandle conductor, IntPtr buffer, int w, int h);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RequestKeyFrame(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void AddVideoSource(ConductorHandle conductor, int srcIndex, int srcType);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RemoveVideoSource(ConductorHandle conductor, int srcIndex, int srcType);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ChangeVideoSource(ConductorHandle conductor, int srcIndex, int srcType);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetSecureDisplay(ConductorHandle conductor, [MarshalAs(UnmanagedType.LPUTF8Str)] string windowIDs, int index);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr GetVideoSourceDevices(ConductorHandle conductor, int type, out int count);
    /// <summary>A BGRA picture of the source allocated with malloc; the caller frees it.</summary>
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr GetVideoThumbnail(ConductorHandle conductor, int srcId, int srcType, out int width, out int height, out int stride);

    // Audio
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAudio(ConductorHandle conductor, [MarshalAs(UnmanagedType.I1)] bool enable);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void PushAudioFrame(ConductorHandle conductor, IntPtr audio_data, int bits_per_sample, int sample_rate, int number_of_channels, int number_of_frames);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int AudioChannelNumber(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int AudioSampleRate(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool HasRemoteAudio(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ChangeAudioSpeaker(ConductorHandle conductor, int device);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ChangeAudioMicrophone(ConductorHandle conductor, int device);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void StartAudioDevice(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void StopAudioDevice(ConductorHandle conductor);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void EnableMicrophone(ConductorHandle conductor, int status);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void EnableSpeaker(ConductorHandle conductor, int status);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr GetAudioMicrophoneDevices(ConductorHandle conductor, out int count);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr GetAudioSpeakerDevices(ConductorHandle conductor, out int count);

    // Permissions (no conductor needed)
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int CheckDevicePermission(int deviceType);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int RequestDevicePermission(int deviceType);

    // Callbacks
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetIceCandidateCallback(ConductorHandle conductor, IceCandidateCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetSuccessAnswerCallback(ConductorHandle conductor, SuccessAnswerCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetSuccessOfferCallback(ConductorHandle conductor, SuccessOfferCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetFailureCallback(ConductorHandle conductor, FailureCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDataMessageCallback(ConductorHandle conductor, DataMessageCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBinaryMessageCallback(ConductorHandle conductor, BinaryMessageCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetConnectionChangedCallback(ConductorHandle conductor, ConnectionChangedCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetVideoSourceChangedCallback(ConductorHandle conductor, VideoSourceChangedCallback callback, IntPtr context);
    [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRemoteFrameCallback(ConductorHandle conductor, RemoteFrameCallback callback, IntPtr context);

    public static class MarshalHelper
    {
      /// <summary>The library's device list: count entries of { int id; const char* name; }.</summary>
      [StructLayout(LayoutKind.Sequential)]
      private struct DeviceEntry
      {
        public int id;
        public IntPtr name;
      }

      public static Dictionary<int, string> IntPtrToDictionary(IntPtr ptr, int count)
      {
        var result = new Dictionary<int, string>();
        int size = Marshal.SizeOf<DeviceEntry>();
        for (int i = 0; ptr != IntPtr.Zero && i < count; i++)
        {
          var entry = Marshal.PtrToStructure<DeviceEntry>(ptr + i * size);
          result[entry.id] = Marshal.PtrToStringUTF8(entry.name);
        }
        return result;
      }
    }
  }
}
