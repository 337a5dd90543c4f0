/*
 * Holds bindable state for a set of permission indicators: a bitmap each for keyboard, mouse,
 * speaker, microphone, clipboard and transfer, tool-tip strings for four of them, and one text
 * property. Every setter goes through RaiseAndSetIfChanged, so bound views are notified only when
 * a different value is assigned. Bitmaps are released only by ClearBitmap.
 */
using ReactiveUI;
using Avalonia.Media.Imaging;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Avalonia.Media;
using TALRORO.Common.Util;
using SharedUI.Resource;

namespace SharedUI.ViewModels
{
    public class PermissionViewModel : ReactiveObject
    {
        public Bitmap KeyboardImage
        {
            get => _KeyboardImage;
            set => this.RaiseAndSetIfChanged(ref _KeyboardImage, value);
        }
        Bitmap _KeyboardImage;

        public Bitmap MouseImage
        {
            get => _MouseImage;
            set => this.RaiseAndSetIfChanged(ref _MouseImage, value);
        }
        Bitmap _MouseImage;

        public Bitmap SpeakerImage
        {
            get => _SpeakerImage;
            set => this.RaiseAndSetIfChanged(ref _SpeakerImage, value);
        }
        Bitmap _SpeakerImage;

        public Bitmap MicImage
        {
            get => _MicImage;
            set => this.RaiseAndSetIfChanged(ref _MicImage, value);
        }
        Bitmap _MicImage;

        public string CallDuration
        {
            get => _callDuration;
            set => this.RaiseAndSetIfChanged(ref _callDuration, value);
        }
        /// <summary>
        /// Starts as the microphone permission resource text instead of null, so a binding shows
        /// that text until another value is set.
        /// </summary>
        string _callDuration = AppResource.PermissionMicrophone;
        public Bitmap ClipboardImage
        {
            get => _ClipboardImage;
            set => this.RaiseAndSetIfChanged(ref _ClipboardImage, value);
        }
        Bitmap _ClipboardImage;
        public Bitmap TransferImage
        {
            get => _TransferImage;
            set => this.RaiseAndSetIfChanged(ref _TransferImage, value);
        }
        Bitmap _TransferImage;

        public string MouseToolTip
        {
            get => _mouseToolTip;
            set => this.RaiseAndSetIfChanged(ref _mouseToolTip, value);
        }
        string _mouseToolTip;

        public string KeyboardToolTip
        {
            get => _keyboardToolTip;
            set => this.RaiseAndSetIfChanged(ref _keyboardToolTip, value);
        }
        string _keyboardToolTip;

        public string ClipboardToolTip
        {
            get => _clipboardToolTip;
            set => this.RaiseAndSetIfChanged(ref _clipboardToolTip, value);
        }
        string _clipboardToolTip;

        public string TransferToolTip
        {
            get => _TransferToolTip;
            set => this.RaiseAndSetIfChanged(ref _TransferToolTip, value);
        }
        string _TransferToolTip;

        /// <summary>
        /// Disposes and nulls the backing fields directly, bypassing the setters, so no change
        /// notification is raised and bound views are not told. Setters never dispose a bitmap they
        /// replace, so this releases only the bitmaps still held at the time of the call.
        /// </summary>
        public void ClearBitmap()
        {
            if (_KeyboardImage != null)
            {
                _KeyboardImage.Dispose();
                _KeyboardImage = null;
            }

            if (_MouseImage != null)
            {
                _MouseImage.Dispose();
                _MouseImage = null;
            }

            if (_SpeakerImage != null)
            {
                _SpeakerImage.Dispose();
                _SpeakerImage = null;
            }

            if (_MicImage != null)
            {
                _MicImage.Dispose();
                _MicImage = null;
            }

            if (_ClipboardImage != null)
            {
                _ClipboardImage.Dispose();
                _ClipboardImage = null;
            }

            if (_TransferImage != null)
            {
                _TransferImage.Dispose();
                _TransferImage = null;
            }
        }
    }
}
