/*
 * Opaque 64-byte native buffer made of eight ulongs, used only through pointers; copying and
 * release are handed to native methods.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using WebRtc.NET;
using static WebRtc.NET.Native;
using size_t = System.UInt64;


internal unsafe struct NativeBuffer64
{
    private fixed ulong _[8];

    public static void CopyFrom(NativeBuffer64* destination, NativeBuffer64* source)
    {
        // A null destination makes the copy do nothing; the source pointer is passed on as given.
        if (destination != null)
        {
            NativeMethods.ubRecMov(destination, source);
        }
    }

    public static void Release(NativeBuffer64* buffer)
    {
        NativeMethods.ubDestr(buffer);
    }
}
