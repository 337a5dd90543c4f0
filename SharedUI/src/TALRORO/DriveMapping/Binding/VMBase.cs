/*
 * Runs a load pipeline for view models. LoadData asks BeforeLoad subscribers whether to proceed,
 * calls the overridable DoLoadData, then raises Loaded; Refresh runs the same pipeline on a
 * thread-pool thread. SaveData only raises Saved, so subclasses write their data before calling
 * the base.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.Binding
{
    public class VMBase : BindableBase
    {
        /// <summary>
        /// These are public delegate fields rather than events, so outside code can both add
        /// handlers and invoke or replace them.
        /// </summary>
        public EventHandler Loaded;
        public EventHandler Saved;
        public CancelEventHandler BeforeLoad;
        bool _isCanceled = false;
        bool _isLoaded = false;

        public bool IsCanceled
        {
            get { return _isCanceled; }
            set { _isCanceled = value; }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        public VMBase() { }

        public VMBase(EventHandler eventLoaded = null)
        {
            if (eventLoaded != null)
                Loaded += eventLoaded;
        }

        public void Refresh()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(obj => LoadData());
        }

        public void LoadData()
        {
            // Any exception from a step is swallowed. If DoLoadData throws, IsLoaded stays false
            // and Loaded is not raised.
            try
            {
                if (!DoBeforeLoadData())
                {
                    return;
                }
                _isLoaded = false;

                DoLoadData();
                _isLoaded = true;

                DoAfterLoadData();

            }
            catch (Exception)
            {
            }
        }

        protected virtual bool DoBeforeLoadData()
        {

            if (BeforeLoad != null)
            {
                // A fresh argument is created per call; any subscriber setting Canceled stops the
                // load before IsLoaded is reset.
                CancelEventArg e = new CancelEventArg();
                BeforeLoad(this, e);
                if (e.Canceled)
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void DoLoadData()
        {
        }

        protected virtual void DoAfterLoadData()
        {
            if (Loaded != null)
                Loaded(this, new EventArgs());
        }

        public virtual void SaveData()
        {
            if (Saved != null)
                Saved(this, new EventArgs());
        }

    }

    public class CancelEventArg : EventArgs
    {
        public bool Canceled { get; set; }

    }

}
