/*
 * Shows a settings panel for choosing and enabling the microphone and speaker. When the control
 * loads, it fills two combo boxes with device names from the window manager, selects the saved
 * indexes, and sets the enable/disable radio buttons from the stored settings. The selection and
 * radio-button handlers write back into the shared AppDataPath.Instance.Setting object and save it
 * at once. A changed device index is also passed to the app's WebRTC model when one exists.
 * Outside Windows, a warning appears if devices are missing and permission checks fail, and a
 * permission button calls a callback the host supplies.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRORO.Common.Share;
using Newtonsoft.Json;
using PlatformAbstraction;
using ReactiveUI;
using BusinessLogic.Utils;

namespace SharedUI
{
    public partial class VideoAudioUserControl : UserControl
    {
        /// <summary>
        /// Callback set by the host to open permission settings; while it is null, the permission
        /// button does nothing.
        /// </summary>
        public Action OpenPermission;
        ObservableCollection<string> microphones { get; set; }
        ObservableCollection<string> speakers { get; set; }
        public VideoAudioUserControl()
        {
            InitializeComponent();
            this.Loaded += VideoAudioUserControl_Loaded;
        }
        private void VideoAudioUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists are rebuilt on every Loaded event so they show what the window manager
            // reports now; Clear keeps a second load from adding duplicate entries.
            var windowManager = AppWindowManager.GetInstance();

            cbMicList.Items.Clear();
            microphones = new ObservableCollection<string>(windowManager.GetMicrophoneNames());
            foreach (var microphone in microphones)
            {
                cbMicList.Items.Add(microphone);
            }
            // A saved index that no longer fits the list falls back to the first entry, or to no
            // selection when the list is empty. For example, MicIndex 2 with two microphones gives
            // index 0.
            if (microphones.Count > AppDataPath.Instance.Setting.MicIndex)
            {
                cbMicList.SelectedIndex = AppDataPath.Instance.Setting.MicIndex;
            }
            else
                cbMicList.SelectedIndex = microphones.Count > 0 ? 0 : -1;

            cbSpeakerList.Items.Clear();
            speakers = new ObservableCollection<string>(windowManager.GetSpeakerNames());
            foreach (var speaker in speakers)
            {
                cbSpeakerList.Items.Add(speaker);
            }
            if (speakers.Count > AppDataPath.Instance.Setting.SpeakerIndex)
                cbSpeakerList.SelectedIndex = AppDataPath.Instance.Setting.SpeakerIndex;
            else
                cbSpeakerList.SelectedIndex = speakers.Count > 0 ? 0 : -1;

            rbDisableMic.IsChecked = !AppDataPath.Instance.Setting.EnableMic;
            rbEnableMic.IsChecked = AppDataPath.Instance.Setting.EnableMic;

            rbDisableSpeaker.IsChecked = !AppDataPath.Instance.Setting.EnableSpeaker;
            rbEnableSpeaker.IsChecked = AppDataPath.Instance.Setting.EnableSpeaker;

            // Because && binds tighter than ||, the warning shows in two cases: there are no
            // microphones and the mic check does not return 3, or there are no speakers and the
            // screen-and-audio check fails.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                bool havAudioPermission = CheckPermission.Instance.CheckMicPermission() == 3;
                if (microphones.Count == 0 && (!havAudioPermission) || speakers.Count == 0 && !CheckPermission.Instance.CheckScreenAndAudioPermission())
                {
                    tbWarning.IsVisible = true;
                }
            }
        }
        protected void btnMicrophone_Click(object sender, RoutedEventArgs re)
        {
            if (sender is RadioButton button)
            {
                // Tag "0" disables the microphone and "1" enables it; any other tag leaves the
                // flag unchanged but still saves.
                switch (button.Tag as string)
                {
                    case "0":
                        AppDataPath.Instance.Setting.EnableMic = false;
                        break;
                    case "1":
                        AppDataPath.Instance.Setting.EnableMic = true;
                        break;
                }
                AppDataPath.Instance.SaveSetting();
            }
        }
        private void OnComBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // -1 means nothing is selected, as after Items.Clear, and must not be stored as a
                // device index.
                if (comboBox.SelectedIndex == -1) return;
                // Tag "0" marks the microphone list and "1" the speaker list, and each writes its
                // own saved index.
                switch (comboBox.Tag as string)
                {
                    case "0":
                        // The WebRTC model is told only when the index differs from the saved one,
                        // so picking the already saved device does not ask it to switch.
                        if (AppDataPath.Instance.Setting.MicIndex != comboBox.SelectedIndex)
                        {
                            changeWebRTCMicIndex(comboBox.SelectedIndex);
                        }

                        AppDataPath.Instance.Setting.MicIndex = comboBox.SelectedIndex;
                        break;
                    case "1":
                        if (AppDataPath.Instance.Setting.SpeakerIndex != comboBox.SelectedIndex)
                        {
                            changeWebRTCSpeakerIndex(comboBox.SelectedIndex);
                        }
                        AppDataPath.Instance.Setting.SpeakerIndex = comboBox.SelectedIndex;
                        break;
                }
                AppDataPath.Instance.SaveSetting();
            }
        }

        void changeWebRTCMicIndex(int micIndex)
        {
            // When the app has no WebRTC model, only the saved setting changes.
            if (OBTARIO.SharedUI.App.webRTCModel != null)
            {
                OBTARIO.SharedUI.App.webRTCModel.ChangeListMicIndex(micIndex);
            }
        }

        void changeWebRTCSpeakerIndex(int speakerIndex)
        {
            if (OBTARIO.SharedUI.App.webRTCModel != null)
            {
                OBTARIO.SharedUI.App.webRTCModel.ChangeListSpeakerIndex( speakerIndex);
            }
        }

        protected void btnSpeaker_Click(object sender, RoutedEventArgs re)
        {
            if (sender is RadioButton button)
            {
                // Same tag scheme as the microphone buttons, applied to the speaker flag.
                switch (button.Tag as string)
                {
                    case "0":
                        AppDataPath.Instance.Setting.EnableSpeaker = false;
                        break;
                    case "1":
                        AppDataPath.Instance.Setting.EnableSpeaker = true;
                        break;
                }
                AppDataPath.Instance.SaveSetting();
            }
        }


        protected void btnOpenPermission_Click(object sender, RoutedEventArgs re)
        {
            if (OpenPermission != null)
            {
                OpenPermission();
            }
        }
    }
}
