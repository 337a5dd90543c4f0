/*
 * Keeps one shared instance of each settings view model and hands callers a Loaded callback. A
 * first call creates the model and loads it, asynchronously for vmBasicInfo and synchronously for
 * vmSettings. Later calls subscribe the handler and invoke it at once with the existing instance.
 */
using System;

namespace TALRORO.DriveMapping.ViewModel
{
    public class StaticView
    {
        public static VMBasicInfo vmBasicInfo;
        public static VMSettings vmSettings;


        public static void InitialAll(EventHandler vmBasicInfoLoaded, EventHandler vmSettingsLoaded)
        {
            vmBasicInfo = null;
            vmSettings = null;
            InitialvmBasicInfo(vmBasicInfoLoaded);
            InitialvmSettings(vmSettingsLoaded);
        }

        public static void InitialvmBasicInfo(EventHandler loaded)
        {
            if (vmBasicInfo == null)
            {
                vmBasicInfo = new VMBasicInfo(loaded);
                vmBasicInfo.Refresh();
            }
            else
            {
                vmBasicInfo.Loaded += loaded;
                loaded(vmBasicInfo, new System.EventArgs());
            }
        }

        public static void InitialvmSettings(EventHandler loaded)
        {
            if (vmSettings == null)
            {
                // Assigned before LoadData because VMSettings.DoLoadData reads
                // StaticView.vmSettings.
                vmSettings = new VMSettings(loaded);
                vmSettings.LoadData();
            }
            else
            {
                vmSettings.Loaded += loaded;
                loaded(vmSettings, new System.EventArgs());
            }
        }


    }
}
