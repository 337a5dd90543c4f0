/*
 * Forwards calls that add, remove and switch shared video sources, and that control audio devices,
 * to native functions. Source and enable calls go through the scd pointer and are skipped while it
 * is null. Audio device calls pass the pointer from GetNative() directly. Each instance method
 * that reaches native code ends with GC.KeepAlive(this). The static GetVideoSize reads the native
 * handle and returns a width and height pair.
 */
using System;
using static WebRtc.NET.Native;

namespace WebRtc.NET
{
    public class SharedSourceManagedConductor : ManagedConductor
    {
        /// <summary>
        /// Native conductor used by the source and enable methods; while it is null those methods
        /// call nothing.
        /// </summary>
        unsafe SharedSourceConductor* scd = null;
        int videoDefaultFps = 15;
        public void AddVideoSource(int vSrcIndex, int vSrcType)
        {
            unsafe
            {
                if (scd != null)
                    AddVideoSourceD(scd, vSrcIndex, vSrcType);

                // Keeps this instance reachable until the native call has returned, so the
                // collector cannot reclaim it during the call.
                GC.KeepAlive(this);
            }



        }

        public void RemoveVideoSource(int vSrcIndex, int vSrcType)
        {

            unsafe
            {
                if (scd != null)
                    RemoveVideoSourceD(scd, vSrcIndex, vSrcType, true);

                GC.KeepAlive(this);
            }


        }

        public override void PushFrame()
        {
        }
        public override unsafe byte* VideoCapturerI420Buffer(ulong w, ulong h)
        {
            return null;
        }


        public override unsafe void PushAudioFrame(void* audio_data, int bits_per_sample, int sample_rate, int number_of_channels, int number_of_frames)
        {
        }

        public void ChangeVideoSource(int newSourceIndex, int type)
        {
            unsafe
            {
                if (scd != null)
                {
                    ChangeVideoSourceD(scd, newSourceIndex, type);
                }

                GC.KeepAlive(this);
            }

        }


        public void ChangeAudioSpeaker(int newAudioDevice)
        {

            unsafe
            {
                // These audio calls pass GetNative() rather than scd, so they run even when scd is
                // null.
                ChangeAudioSpeakerD(GetNative(), newAudioDevice);

                GC.KeepAlive(this);
            }
        }

        public void ChangeAudioMicrophone(int newAudioDevice)
        {

            unsafe
            {
                ChangeAudioMicrophoneD(GetNative(), newAudioDevice);

                GC.KeepAlive(this);
            }
        }
        public void StartAudioDevice()
        {

            unsafe
            {
                StartAudioDeviceD(GetNative());

                GC.KeepAlive(this);
            }
        }
        public void StopAudioDevice()
        {

            unsafe
            {
                StopAudioDeviceD(GetNative());

                GC.KeepAlive(this);
            }
        }




        public void EnableMicrophone(int status)
        {
            unsafe
            {
                if (scd != null)
                {
                    EnableMicrophoneD(scd, status);
                }

                GC.KeepAlive(this);
            }

        }

        public void EnableSpeaker(int status)
        {
            unsafe
            {
                if (scd != null)
                {
                    EnableSpeakerD(scd, status);
                }

                GC.KeepAlive(this);
            }

        }


        public static int[] GetVideoSize(int srcId, int srcType)
        {
            unsafe {
                // Holds width at index 0 and height at index 1; it stays [0, 0] if either native
                // lookup returns null.
                int[] wh = new int[2];

                // Reads a long from the address that GetNative() returns and passes that value as
                // the handle for the lookup.
                countable_track_video* tGetVSrc = GetVideoSizeD(*(long*)GetNative(), srcId, srcType);
                if (tGetVSrc != null)
                {
                    // The size comes from the desktop capturer behind the track, not from the
                    // track itself.
                    webrtc.capture.desktop_capturer* innerV = GetDesktopCapturerD(tGetVSrc);
                    if (innerV != null)
                    {
                        wh[0] = GetCapturerWidthD(innerV);
                        wh[1] = GetCapturerHeightD(innerV);
                    }
                }

                return wh;
            }
        }

    }
}
