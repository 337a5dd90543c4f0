/*
 * Wraps a native WebRTC conductor handle so managed code can drive a peer connection and receive
 * its results as .NET events. Outgoing calls (offers, answers, ICE candidates, data channel sends,
 * audio and video sources and devices) pass the handle to matching NativeInterop functions.
 * Results come back from native code through delegates that SetEventCallbacks registers, and each
 * one raises the matching event. Only the four-argument constructor registers those delegates. The
 * handle is shared by every method, and Dispose stops the native side before releasing it.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NativeRTCBridge
{
  /// <summary>
  /// Each public method forwards to NativeInterop with the stored handle. Native reports arrive on
  /// the protected callback methods, which turn them into events.
  /// </summary>
  public class ManagedConductor
  {
    public delegate void OnCallbackConnectionChange(int type, int newvalue);
    public delegate void OnCallbackDataBinaryMessage(byte[] msg);
    public delegate void OnCallbackDataMessage(string msg);
    public delegate void OnCallbackError(string error);
    public delegate void OnCallbackIceCandidate(string sdp_mid, int sdp_mline_index, string sdp);
    public unsafe delegate void OnCallbackRender(byte* frame_buffer, uint w, uint h);
    public unsafe delegate void OnCallbackAudioRender(byte* audio_data, int bits_per_sample, int sample_rate, uint number_of_channels, uint number_of_frames);
    public unsafe delegate void OnCallbackRenderRemoteVideoFrame(void* frame);
    public unsafe delegate void OnCallbackNewEncodedVideoFrame(byte* data, ulong size, int width, int height, bool isKeyFrame);
    public unsafe delegate void OnCallbackNewEncodedAudioFrame(byte* data, ulong size);
    public delegate void OnCallbackSdp(string sdp);
    public delegate void OnVideoSourceChanged(int chgOldType, int chgNewType, int srcType, int srcIndex);
    public event OnCallbackNewEncodedAudioFrame OnNewEncodedAudioFrame;
    public event OnCallbackNewEncodedVideoFrame OnNewEncodedVideoFrame;
    public event OnCallbackConnectionChange OnConnectionChanged;
    public event OnCallbackAudioRender OnRenderAudioRemote;
    public event OnCallbackRenderRemoteVideoFrame OnRenderRemoteVideoFrame;
    public event OnCallbackRender OnRenderRemote;
    public event OnCallbackRender OnRenderLocal;
    public event OnCallbackDataBinaryMessage OnDataBinaryMessage;
    public event OnCallbackDataMessage OnDataMessage;
    public event OnCallbackError OnFailure;
    public event Action OnError;
    public event OnCallbackIceCandidate OnIceCandidate;
    public event OnCallbackSdp OnSuccessAnswer;
    public event OnCallbackSdp OnSuccessOffer;
    public event OnVideoSourceChanged OnVideoSrcChanged;
    private bool m_initialized;
    private bool m_connected;

    /// <summary>
    /// Handle passed to every native call. It is null after Dispose and after the bool constructor,
    /// which never assigns it.
    /// </summary>
    private NativeInterop.ConductorHandle conductor;
    /// <summary>
    /// These delegates are kept in fields so the garbage collector does not reclaim them while
    /// native code still holds their function pointers.
    /// </summary>
    private NativeInterop.IceCandidateCallback _iceCandidateCallback;
    private NativeInterop.SuccessAnswerCallback _successAnswerCallback;
    private NativeInterop.SuccessOfferCallback _successOfferCallback;
    private NativeInterop.FailureCallback _failureCallback;
    private NativeInterop.DataMessageCallback _dataMsgCallback;
    private NativeInterop.BinaryMessageCallback _bMsgCallback;
    private NativeInterop.ConnectionChangedCallback _connectionChangedCallback;
    private NativeInterop.VideoSourceChangedCallback _videoSourceChangedCallback;
    private NativeInterop.RemoteFrameCallback _remoteFrameCallback;

    /// <summary>
    /// Stops the native conductor before disposing the handle. Setting the field to null makes a
    /// second Dispose call do nothing.
    /// </summary>
    public void Dispose()
    {
      if (conductor != null)
      {
        NativeInterop.Stop(conductor);
        conductor.Dispose();
        conductor = null;
      }
    }

    private int videoDefaultFps = 25;

    /// <summary>
    /// Passes video index -1, video type 0, 10 fps capture and audio device 0, in the order the
    /// four-argument constructor uses. It does not call SetEventCallbacks, so no managed callbacks
    /// are registered for this instance.
    /// </summary>
    public ManagedConductor()
    {
      conductor = NativeInterop.Create(-1, 0, 10, 0);
    }

    /// <summary>
    /// Creates the native conductor first, then registers the callbacks, because registration needs
    /// the new handle.
    /// </summary>
    public ManagedConductor(int videoIndex, int videoType, int videoCaptureFps, int audioDeviceIndex)
    {
      conductor = NativeInterop.Create(videoIndex, videoType, videoCaptureFps, audioDeviceIndex);
      SetEventCallbacks();

    }

    /// <summary>
    /// Creates no native conductor and registers no callbacks, whatever value is passed.
    /// </summary>
    public ManagedConductor(bool notInitialize)
    {
    }

    public void InitializeSSL()
    {
    }

    public void CleanupSSL()
    {
    }

    public virtual bool InitializePeerConnection()
    {
      return NativeInterop.InitializePeerConnection(conductor);
    }

    public virtual void CreateOffer()
    {
      NativeInterop.CreateOffer(conductor);
    }

    /// <summary>
    /// The native call returns nothing here, so this method returns true in every case.
    /// </summary>
    public virtual bool ProcessMessages(int delay)
    {
      NativeInterop.ProcessMessages(conductor, delay);
      return true;
    }

    public virtual bool OpenVideoCaptureDevice(string name)
    {
      return true;
    }

    public virtual bool IsDataChannelOpen()
    {
      return NativeInterop.IsDataChannelOpen(conductor);
    }

    public virtual UInt64 BufferedAmount()
    {
      return NativeInterop.GetDataChannelBufferedAmount(conductor);
    }

    public virtual List<string> GetVideoDevices()
    {
      return new List<string>();
    }


    public virtual void OnOfferReply(string type, string sdp)
    {
      NativeInterop.OnOfferReply(conductor, type, sdp);
    }

    public virtual void OnOfferRequest(string sdp)
    {
      NativeInterop.OnOfferRequest(conductor, sdp);
    }

    public virtual bool AddIceCandidate(string sdp_mid, int sdp_mlineindex, string sdp)
    {
      return NativeInterop.AddIceCandidate(conductor, sdp_mid, sdp_mlineindex, sdp);
    }

    public virtual void AddServerConfig(string uri, string username, string password)
    {
      NativeInterop.AddServerConfig(conductor, uri, username, password);
    }

    public virtual void CreateDataChannel(string label)
    {
      NativeInterop.CreateDataChannel(conductor, label);
    }

    public virtual void DataChannelSendText(string text)
    {
      NativeInterop.DataChannelSendText(conductor, text);
    }

    /// <summary>
    /// The byte count comes from the array's own Length. A null array throws before the native call
    /// is made.
    /// </summary>
    public virtual void DataChannelSendData(byte[] array_data)
    {
      NativeInterop.DataChannelSendData(conductor, array_data, array_data.Length);
    }

    public virtual void SetAudio(bool enable)
    {
      NativeInterop.SetAudio(conductor, enable);
    }

    public virtual void SetVideoCapturer(int width, int height, int captureFps, bool barcodeEnabled)
    {
      NativeInterop.SetVideoCapturer(conductor, width, height, captureFps, barcodeEnabled);
    }

    /// <summary>
    /// Returns the native buffer address cast to a byte pointer for a frame of w by h.
    /// </summary>
    public virtual unsafe byte* VideoCapturerI420Buffer(int w, int h)
    {
      return (byte*)NativeInterop.VideoCapturerI420Buffer(conductor, w, h);
    }

    public virtual unsafe void PushFrame(void* videoFrame)
    {
      NativeInterop.PushFrame(conductor);
    }

    /// <summary>
    /// Width and height are narrowed from UInt64 to int before they are passed to native code.
    /// </summary>
    public virtual unsafe void PushFrame(byte* buffer, UInt64 w, UInt64 h)
    {
      NativeInterop.PushFrameData(conductor, (IntPtr)buffer, (int)w, (int)h);
    }

    public virtual void PushFrame()
    {
      NativeInterop.PushFrame(conductor);
    }

    public virtual unsafe void PushAudioFrame(void* audio_data, int bits_per_sample, int sample_rate, int number_of_channels, int number_of_frames)
    {
      NativeInterop.PushAudioFrame(conductor, (IntPtr)audio_data, bits_per_sample, sample_rate, number_of_channels, number_of_frames);
    }

    public virtual void RequestKeyFrame()
    {
      NativeInterop.RequestKeyFrame(conductor);
    }

    /// <summary>
    /// Works as a one-shot test-and-set. The first call sets the flag and returns false, and every
    /// later call returns true. Nothing else in this class sets m_initialized.
    /// </summary>
    public virtual bool IsInitialized()
    {
      if (m_initialized)
      {
        return true;
      }
      m_initialized = true;
      return false;
    }

    /// <summary>
    /// Reflects the last data channel state that connectionChangedCallback recorded. It stays false
    /// until a type-1 report with value 1 arrives.
    /// </summary>
    public virtual bool IsConnected()
    {
      if (m_connected)
      {
        return true;
      }
      return false;
    }

    public virtual int AudioChannelNumber()
    {
      return NativeInterop.AudioChannelNumber(conductor);
    }

    public virtual int AudioSampleRate()
    {
      return NativeInterop.AudioSampleRate(conductor);
    }

    public virtual bool HasRemoteAudio()
    {
      return NativeInterop.HasRemoteAudio(conductor);
    }

    /// <summary>
    /// Unlike Dispose, this stops the native conductor but keeps the handle, so later calls still
    /// reach the same conductor.
    /// </summary>
    public virtual void Stop()
    {
      NativeInterop.Stop(conductor);
    }

    public virtual void CaptureFrame() { }

    public virtual void AddVideoSource(int vSrcIndex, int vSrcType)
    {
      NativeInterop.AddVideoSource(conductor, vSrcIndex, vSrcType);
    }

    public virtual void RemoveVideoSource(int vSrcIndex, int vSrcType)
    {
      NativeInterop.RemoveVideoSource(conductor, vSrcIndex, vSrcType);
    }

    public virtual Dictionary<int, int> GetVideoSources()
    {
      return new();
    }

    public virtual void ChangeVideoSource(int newSourceIndex, int type)
    {
      NativeInterop.ChangeVideoSource(conductor, newSourceIndex, type);
    }

    public virtual void SetSecureDisplay(String windowIDs, int index)
    {
      NativeInterop.SetSecureDisplay(conductor, windowIDs, index);
    }

    public virtual void ChangeAudioSpeaker(int newAudioDevice)
    {
      NativeInterop.ChangeAudioSpeaker(conductor, newAudioDevice);
    }

    public virtual void ChangeAudioMicrophone(int newAudioDevice)
    {
      NativeInterop.ChangeAudioMicrophone(conductor, newAudioDevice);
    }

    public virtual void StartAudioDevice()
    {
      NativeInterop.StartAudioDevice(conductor);
    }

    public virtual void StopAudioDevice()
    {
      NativeInterop.StopAudioDevice(conductor);
    }

    public virtual void EnableMicrophone(int status)
    {
      NativeInterop.EnableMicrophone(conductor, status);
    }

    public virtual void EnableSpeaker(int status)
    {
      NativeInterop.EnableSpeaker(conductor, status);
    }

    public virtual Dictionary<int, string> GetVideoSourceDevices(int type)
    {
      // The native call reports the number of entries through count, and MarshalHelper needs that
      // number to read the returned pointer into a dictionary.
      IntPtr result = NativeInterop.GetVideoSourceDevices(conductor, type, out int count);
      return NativeInterop.MarshalHelper.IntPtrToDictionary(result, count);
    }

    public virtual Dictionary<int, string> GetAudioMicrophoneDevices()
    {
      IntPtr result = NativeInterop.GetAudioMicrophoneDevices(conductor, out int count);
      return NativeInterop.MarshalHelper.IntPtrToDictionary(result, count);
    }

    public virtual Dictionary<int, string> GetAudioSpeakerDevices()
    {
      IntPtr result = NativeInterop.GetAudioSpeakerDevices(conductor, out int count);
      return NativeInterop.MarshalHelper.IntPtrToDictionary(result, count);
    }

    /// <summary>
    /// The ref arguments receive the native width, height and stride even when the method returns
    /// null.
    /// </summary>
    public virtual unsafe byte[] GetVideoThumbnail(int srcId, int srcType, ref int width, ref int height, ref int srcStride)
    {
      IntPtr result = NativeInterop.GetVideoThumbnail(conductor, srcId, srcType, out width, out height, out srcStride);
      // A zero or negative width or height means no thumbnail, so null is returned and nothing is
      // copied.
      if (width <= 0 || height <= 0)
        return null;
      // The buffer length is stride times height, so the row padding is included. For example, a
      // stride of 1280 and a height of 180 gives 230400 bytes.
      var size = srcStride * height;
      byte[] array = new byte[size];
      Marshal.Copy(result, array, 0, size);

      return array;
    }

    /// <summary>
    /// Queries the same native thumbnail as GetVideoThumbnail but builds an Avalonia Bitmap from it
    /// instead of a byte array.
    /// </summary>
    public virtual Bitmap GetVideoThumbnailBitmap(int srcId, int srcType, ref int width, ref int height, ref int srcStride)
    {
      IntPtr result = NativeInterop.GetVideoThumbnail(conductor, srcId, srcType, out width, out height, out srcStride);

      if (width <= 0 || height <= 0)
        return null;

      var dpi = new Vector(96, 96);
      var pixelSize = new PixelSize(width, height);

      // The pixels are read as opaque BGRA at 96 dpi, using the native stride as the row pitch.
      var bitmap = new Bitmap(PixelFormat.Bgra8888, AlphaFormat.Opaque, result, pixelSize, dpi, srcStride);
      // The native buffer is released with FreeHGlobal only after the Bitmap constructor has
      // returned.
      Marshal.FreeHGlobal(result);

      return bitmap;
    }

    public virtual int[] GetVideoSize(int srcId, int srcType)
    {
      return new int[2];
    }

    /// <summary>
    /// Any native result of zero or less maps to NO_PERM, and any positive result maps to HAS_PERM.
    /// For example, -1 and 0 both give NO_PERM, while 1 gives HAS_PERM.
    /// </summary>
    public static PermResult CheckPermission(PermDeviceType deviceType)
    {
      int result = NativeInterop.CheckDevicePermission((int)deviceType);

      if (result <= 0)
        return PermResult.NO_PERM;
      else
        return PermResult.HAS_PERM;
    }

    /// <summary>
    /// Uses the same mapping as CheckPermission, but applies it to the native request call rather
    /// than the check.
    /// </summary>
    public static PermResult RequestPermission(PermDeviceType deviceType)
    {
      int result = NativeInterop.RequestDevicePermission((int)deviceType);

      if (result <= 0)
        return PermResult.NO_PERM;
      else
        return PermResult.HAS_PERM;
    }

    /// <summary>
    /// The context argument is ignored, since every callback is registered with IntPtr.Zero. The
    /// event is raised directly, so a handler must already be attached when native code reports a
    /// candidate.
    /// </summary>
    protected void iceCandidateCallback(IntPtr context,
                      [MarshalAs(UnmanagedType.LPStr)] string sdp_mid,
                      int sdp_mlineindex,
                      [MarshalAs(UnmanagedType.LPStr)] string sdp)
    {
      OnIceCandidate(sdp_mid, sdp_mlineindex, sdp);
    }
    protected void successAnswerCallback(IntPtr context, [MarshalAs(UnmanagedType.LPStr)] string sdp)
    {
      OnSuccessAnswer(sdp);
    }
    protected void successOfferCallback(IntPtr context, [MarshalAs(UnmanagedType.LPStr)] string sdp)
    {
      OnSuccessOffer(sdp);
    }
    protected void failureCallback(IntPtr context, [MarshalAs(UnmanagedType.LPStr)] string error)
    {
      OnFailure(error);
    }
    protected void dataMessageCallback(IntPtr context, [MarshalAs(UnmanagedType.LPStr)] string dmsg)
    {
      OnDataMessage(dmsg);
    }

    /// <summary>
    /// Copies size bytes out of the native buffer, so handlers receive a managed array that does
    /// not depend on native memory. A size of 0 yields an empty array.
    /// </summary>
    protected void binaryMessageCallback(IntPtr context, IntPtr data, int size)
    {
      byte[] managedArray = new byte[size];
      Marshal.Copy(data, managedArray, 0, size);
      OnDataBinaryMessage(managedArray);
    }
    protected void dataBinaryCallback(IntPtr context, [MarshalAs(UnmanagedType.LPStr)] byte[] dmsg)
    {
      OnDataBinaryMessage(dmsg);
    }
    protected void connectionChangedCallback(IntPtr context, int type, int newValue)
    {
      // Type 1 is the data channel: 1 open, 0 closed.
      if (type == 1) m_connected = newValue == 1;
      // Every connection change is forwarded after the flag update, including type 1. As a result,
      // handlers that call IsConnected already see the new state.
      OnConnectionChanged(type, newValue);
    }
    protected void videoSourceChangedCallback(IntPtr context, int chgOldType, int chgNewType, int srcType, int srcIndex)
    {
      OnVideoSrcChanged(chgOldType, chgNewType, srcType, srcIndex);
    }
    /// <summary>Only a viewer shows the remote video, so this one is raised only when handled.</summary>
    protected unsafe void remoteFrameCallback(IntPtr context, IntPtr bgra, int width, int height)
    {
      OnRenderRemote?.Invoke((byte*)bgra, (uint)width, (uint)height);
    }


    /// <summary>
    /// Each delegate is stored in its field before its pointer is handed to native code, and every
    /// registration uses IntPtr.Zero as context. This method is called only from the four-argument
    /// constructor, after the handle exists.
    /// </summary>
    private void SetEventCallbacks()
    {
      _connectionChangedCallback = new NativeInterop.ConnectionChangedCallback(connectionChangedCallback);
      NativeInterop.SetConnectionChangedCallback(conductor, _connectionChangedCallback, IntPtr.Zero);
      _dataMsgCallback = new NativeInterop.DataMessageCallback(dataMessageCallback);
      NativeInterop.SetDataMessageCallback(conductor, _dataMsgCallback, IntPtr.Zero);
      _bMsgCallback = new NativeInterop.BinaryMessageCallback(binaryMessageCallback);
      NativeInterop.SetBinaryMessageCallback(conductor, _bMsgCallback, IntPtr.Zero);
      _failureCallback = new NativeInterop.FailureCallback(failureCallback);
      NativeInterop.SetFailureCallback(conductor, _failureCallback, IntPtr.Zero);
      _iceCandidateCallback = new NativeInterop.IceCandidateCallback(iceCandidateCallback);
      NativeInterop.SetIceCandidateCallback(conductor, _iceCandidateCallback, IntPtr.Zero);
      _successAnswerCallback = new NativeInterop.SuccessAnswerCallback(successAnswerCallback);
      NativeInterop.SetSuccessAnswerCallback(conductor, _successAnswerCallback, IntPtr.Zero);
      _successOfferCallback = new NativeInterop.SuccessOfferCallback(successOfferCallback);
      NativeInterop.SetSuccessOfferCallback(conductor, _successOfferCallback, IntPtr.Zero);
      _videoSourceChangedCallback = new NativeInterop.VideoSourceChangedCallback(videoSourceChangedCallback);
      NativeInterop.SetVideoSourceChangedCallback(conductor, _videoSourceChangedCallback, IntPtr.Zero);
      _remoteFrameCallback = new NativeInterop.RemoteFrameCallback(remoteFrameCallback);
      NativeInterop.SetRemoteFrameCallback(conductor, _remoteFrameCallback, IntPtr.Zero);
    }
  }
}
