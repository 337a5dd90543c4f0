/*
 * Tracks other applications' windows that can be shared with remote parties, keyed by integer
 * window handle, and records which of them hold a share token. ExtendingWindowManager keeps two
 * stores on one static instance: a concurrent dictionary of known windows filled by AddProcess,
 * and a token list whose ProcessData entries each link a token ID to a window handle. Adding,
 * moving or removing a token can raise UpdateAppWndBorderColorEvent so a subscriber can drop the
 * highlight of a window no token points to any more. GetProcessDataWithHwnd recomputes IsShare
 * from the token list on every lookup. ExtensionWindowContainer owns one floating window tied to a
 * target handle and forwards its events with that handle appended.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using SharedUI.Controls;
using TALRORO.Common.Util;
using Avalonia;
using Avalonia.Media;
using TALRORO.APILibrary;
using Avalonia.Threading;
using Avalonia.Animation;
using SharedUI.ViewModels;
using TALRORO.Common;
using Avalonia.Metadata;

namespace SharedUI.ExtensionWindow
{
    public sealed class ExtendingWindowManager
    {
       /// <summary>
       /// Other code shares state through this static instance; because the constructor is public,
       /// a separately created manager would start with its own empty stores.
       /// </summary>
       public static ExtendingWindowManager Instance => _instance;

       private static readonly ExtendingWindowManager _instance = new ExtendingWindowManager();

       public Action<ExtensionAndMainWindowCommunicationData> SendMessageToMainWindowEvent;

       public Action<ProcessData> UpdateAppWndBorderColorEvent;

       /// <summary>
       /// Add overwrites an existing key, so calling AddProcess again for a known ID replaces the
       /// record and loses its IsShare and IsSetBorderColor values.
       /// </summary>
       public ThreadSafeDictionaryWrapper<int,ProcessData> _processDict = new ThreadSafeDictionaryWrapper<int,ProcessData>();

       /// <summary>
       /// Several entries may carry the same Hwnd when more than one token shares a window, which
       /// is why removals check for other tokens before notifying.
       /// </summary>
       public ReadWriteLockThreadSafeList _shareTokenList = new ReadWriteLockThreadSafeList();

       /// <summary>
       /// When false, GetProcessDataWithHwnd returns null for every handle; no other member here
       /// checks this flag.
       /// </summary>
       private bool _enableExtensionWindow = true;

       public bool EnableExtensionWindow
       {
           get => _enableExtensionWindow;

           set => _enableExtensionWindow = value;
       }

       public ExtendingWindowManager()
       {
           
       }

       /// <summary>
       /// A null item is ignored; item.ID serves both as the dictionary key and as the record's
       /// Hwnd.
       /// </summary>
       public void AddProcess(SharedUI.Model.RemoteItem item)
       {
           if(item != null){
               ProcessData data = new ProcessData();
               data.Hwnd = item.ID;
               data.Title = item.Name;
               _processDict.Add(item.ID,data);
           }
       }

       /// <summary>
       /// Zero and negative handles are ignored, and deleting an unknown handle does nothing.
       /// </summary>
       public void RemoveProcess(int hwnd)
       {
           if(hwnd > 0){
               _processDict.Delete(hwnd);
           }
       }

       /// <summary>
       /// The handle is narrowed with ToInt32, which throws OverflowException on a 64-bit process
       /// if the value does not fit in an int. IsShare is written onto the stored record itself, so
       /// any caller holding that object sees it change.
       /// </summary>
       public ProcessData GetProcessDataWithHwnd(IntPtr hwnd)
       {
           if(!EnableExtensionWindow)return null;
           if (hwnd != IntPtr.Zero)
           {
               ProcessData data = _processDict.Find(hwnd.ToInt32());
               if(data != null){
                    if(IsAppShared(data.Hwnd)){
                        data.IsShare = true;
                    }
                    else{
                        data.IsShare = false;
                    }
                    return data;
               }
           }
           return null;
       }

       /// <summary>
       /// The answer rests only on the helper's count: zero gives false, anything above zero gives
       /// true.
       /// </summary>
       public bool HasRemoteConnection()
       {
           if(PermissionWindowsHelper.Instance.Count() > 0)return true;
           return false;
       }

    /// <summary>
        /// Add share token
        /// </summary>
        /// <param name="hwnd">Windows Handle</param>
       public void AddShareToken(int hwnd,string tokenID,string remoteName)
       {
           // If the token is already recorded, the window it pointed to is told to drop its
           // highlight, unless another token still points at it, before the record is moved to the
           // new window. A token therefore stays tied to exactly one window.
           ProcessData data = _shareTokenList.FindWithTokenID(tokenID);
           if(data != null){
               // Border listeners are notified only when someone subscribes and no other token still
               // points at the old window. The token record itself is always updated.
               if(UpdateAppWndBorderColorEvent != null && !GetShareTokenList().Any(d => d != data && d.Hwnd == data.Hwnd)){
                   // If the old window was never added, a fresh record that is not stored anywhere
                   // is built, carrying only the handle with IsSetBorderColor set, so the listener
                   // still receives something to act on.
                   ProcessData  dataInDict = _processDict.Find(data.Hwnd);
                   if(dataInDict != null){
                       dataInDict.IsShare = false;
                   }
                   else{
                       dataInDict = new ProcessData();
                       dataInDict.IsShare = false;
                       dataInDict.IsSetBorderColor = true;
                       dataInDict.Hwnd = data.Hwnd;
                   }
                   UpdateAppWndBorderColorEvent.Invoke(dataInDict);
               }
               //Update information
               data.IsShare = true;
               data.TokenID = tokenID;
               data.RemoteName = remoteName;
               // Hwnd is overwritten only after the check above, which needs the old handle: a
               // token on window 100 moving to 200 first notifies for 100 when no other token uses
               // it, then points at 200.
               data.Hwnd = hwnd;
               LogUtil.LogInfo($"[ExtensionWndManager] - Updating shared token:{tokenID}, {hwnd}, {remoteName}, {data.Title}");
               return;
           }
           // A new record keeps the empty Title set by the ProcessData constructor, so the log
           // line shows an empty title.
           data = new ProcessData();
           data.IsShare = true;
           data.TokenID = tokenID;
           data.RemoteName = remoteName;
           data.Hwnd = hwnd;
           _shareTokenList.Add(data);
           LogUtil.LogInfo($"[ExtensionWndManager] - Adding shared token:{tokenID}, {hwnd}, {remoteName}, {data.Title}");
       }
       
       /// <summary>
       /// The token is deleted by its ID alone; hwnd only decides whether to notify. With tokens A
       /// and B on window 300, removing A sends nothing because B remains, while removing B
       /// afterwards sends the event.
       /// </summary>
       public void RemoteShareToken(int hwnd,string token)
       {
           LogUtil.LogInfo($"[ExtensionWndManager] - Deleting shared token:{hwnd}, {token}");
           _shareTokenList.Delete(token);
           if(UpdateAppWndBorderColorEvent != null && !IsAppShared(hwnd)){
               ProcessData  data = _processDict.Find(hwnd);
               if(data != null){
                   data.IsShare = false;
               }
               else{
                   data = new ProcessData();
                   data.IsShare = false;
                   data.IsSetBorderColor = true;
                   data.Hwnd = hwnd;
               }
               UpdateAppWndBorderColorEvent.Invoke(data);
           }
       }

       public List<ProcessData> GetShareTokenList()
       {
           return _shareTokenList.ToList();
       }

       /// <summary>
       /// Linear scan of the token list that stops at the first entry whose Hwnd matches.
       /// </summary>
       public bool IsAppShared(int hwnd)
       {
           foreach(var data in GetShareTokenList()){
               if(data.Hwnd == hwnd)return true;
           }
           return false;
       }

       /// <summary>
       /// The floating window offers token selection while a remote connection exists and default
       /// sharing otherwise.
       /// </summary>
       public void UpdateExtensionViewType()
       {
           if (HasRemoteConnection()){
              ExtensionViewModelHelper.Instance.Update(ExtensionFloatingWindow.Extension_Action_Type.SelectAppForToken);
           }
           else{
              ExtensionViewModelHelper.Instance.Update(ExtensionFloatingWindow.Extension_Action_Type.SelectAppToDefaultShare);
           }
       }

       /// <summary>
       /// Both stores are emptied without raising UpdateAppWndBorderColorEvent for any window.
       /// </summary>
       public void Clear(){
           _processDict.Clear();
           _shareTokenList.ClearAll();
       }

        /// <summary>
        /// Flags are checked in order default share, token, group; when all are false, the
        /// default-share text is returned.
        /// </summary>
        public string GetTitle(bool bAppToDefaultShare,bool bAppForToken,bool bAppForGroup){
            if(bAppToDefaultShare)return "Select this app window to share";
            if(bAppForToken)return "Manage connection";
            if(bAppForGroup)return "Manage group";
            return "Select this app window to share";
        }

        /// <summary>
        /// Only records stored in the dictionary are scanned, so the temporary records built in
        /// AddShareToken and RemoteShareToken never appear here. On an exception the message is
        /// logged and whatever was collected so far is returned.
        /// </summary>
        public List<int> GetHwndOfBorderColorChange(){
            List<int> hwndList = new List<int>();
            try{
                var processList = _processDict.GetAllValues().ToList();
                if(processList != null){
                    foreach(var data in processList){
                        if(data.IsSetBorderColor){
                            hwndList.Add(data.Hwnd);
                        }
                    }
                }
            }
            catch(Exception ex){
               LogUtil.LogError(ex.Message);
            }
            return hwndList;
        }
    }

    /// <summary>
    /// One record type serves both as a dictionary entry describing a known window and as a
    /// token-list entry tying a token to a window.
    /// </summary>
    public class ProcessData
    {
        private bool _bShare;
        private bool _bSetBorderColor;
        private int _hwnd = -1;
        private string _title = "";

        private string _tokenID = "";

        private string _remoteName = "";

        public ProcessData(){
            Title = "";
            TokenID = "";
        }

        /// <summary>
        /// Defaults to 0 unless set, since it is an auto-property.
        /// </summary>
        public int Hwnd{
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public bool IsShare
        {
            get => _bShare;
            set => _bShare = value;
        }

        public bool IsSetBorderColor
        {
            get => _bSetBorderColor;
            set => _bSetBorderColor = value;
        }
        public string TokenID
        {
            get => _tokenID;
            set => _tokenID = value;
        }

        public string RemoteName
        {
            get => _remoteName;
            set => _remoteName = value;
        }
    }

    /// <summary>
    /// Payload passed to SendMessageToMainWindowEvent; Type starts as SelectDefaultShareApp and
    /// TokenID as an empty string.
    /// </summary>
    public class ExtensionAndMainWindowCommunicationData
    {
        public enum  Extension_Manage_Type{
            ExtensionShowShareWindowType = 0,
            ShareAppToGroupUsersWindowType = 1,
            SelectDefaultShareApp = 2,
            ShareAppType = 3,
            DisconnectionType = 4,
        }
        private Extension_Manage_Type _type = Extension_Manage_Type.SelectDefaultShareApp;

        public Extension_Manage_Type Type
        {
            get => _type;
            set => _type = value;
        }

        private int _wndHandle;

        public int WndHanlde
        {
            get => _wndHandle;
            set => _wndHandle = value;
        }

        private string _tokenID = "";

        public string TokenID
        {
            get => _tokenID;

            set => _tokenID = value;
        }

        private string _data;

        public string Data
        {
            get => _data;
            set => _data = value;
        }

        public ExtensionAndMainWindowCommunicationData(){

        }
    }

    /// <summary>
    /// Creating a container immediately creates and shows its floating window; an attached handle
    /// of -1 means no target window.
    /// </summary>
    public class ExtensionWindowContainer
    {
        public ExtensionFloatingWindow _quickPermissionWnd;

        public ExtensionWindowBorder _windowBorder;

        private int _hWndOfAttach = -1;
        public nint QuickWndHandle = IntPtr.Zero;

        private IntPtr WndBorderHandle = IntPtr.Zero;
        public string AppTitle = "";
        private bool _bVisible;

        public Action<double,double,bool,int> MoveAttachWindowEvent;

        public  Action<double,double,bool,int,int,int> RemoveForegroundWindowEvent;

        public ExtensionWindowContainer(int hwnd,string title){
            _hWndOfAttach = hwnd;
            AppTitle = title;
            CreateQuickPermissionWnd(title);
        }

        /// <summary>
        /// The handler is subscribed before Show so no move event is missed, and the handle is read
        /// only after the window has been shown.
        /// </summary>
        private void CreateQuickPermissionWnd(string title)
        {
            _quickPermissionWnd = new ExtensionFloatingWindow(title);
            _quickPermissionWnd.MoveAttachWindowEvent += MoveAttachWindowEventFun;
            _quickPermissionWnd.Show();
            QuickWndHandle =  _quickPermissionWnd.GetWindowHandle().Value;
            _quickPermissionWnd.SetAttachWndHandle(_hWndOfAttach);
        }

        /// <summary>
        /// The attached handle is appended so a subscriber handling several containers knows which
        /// target window moved.
        /// </summary>
        private void MoveAttachWindowEventFun(double x,double y,bool bDragging){
           if(MoveAttachWindowEvent != null){
               MoveAttachWindowEvent.Invoke(x,y,bDragging,_hWndOfAttach);
           }
        }

        /// <summary>
        /// Same pattern as the floating window: subscribe, show, then keep the native handle for
        /// RemoveForegroundWindowEventFun.
        /// </summary>
        private void CreateWindowBorder()
        {
            _windowBorder = new ExtensionWindowBorder();
            _windowBorder.RemoveForegroundWindowEvent += RemoveForegroundWindowEventFun;
            _windowBorder.Show();
            WndBorderHandle = _windowBorder.GetWindowHandle().Value;
        }

        /// <summary>
        /// Unsubscribing first keeps move events from firing while the floating window closes; the
        /// border window is not touched here.
        /// </summary>
        public void ClearAndClose(){
            _quickPermissionWnd.MoveAttachWindowEvent -= MoveAttachWindowEventFun;
            _quickPermissionWnd.CleanAndClose();
            _quickPermissionWnd.Close(); 
        }

        public void SetAttachWnd(int hwnd)
        {
            _hWndOfAttach = hwnd;
            _quickPermissionWnd.SetAttachWndHandle(hwnd);
        }

        /// <summary>
        /// The handle is reset only when it matches the current target; the floating window keeps
        /// its own copy of the handle.
        /// </summary>
        public void CheckIfAttachWndIsDestroy(int hwnd)
        {
            if(_hWndOfAttach == hwnd){
                _hWndOfAttach = -1;
            }
        }

        /// <summary>
        /// The -1 marker for no target maps to IntPtr.Zero.
        /// </summary>
        public IntPtr GetAttachWnd()
        {
            if(_hWndOfAttach == -1)return IntPtr.Zero;
            return new IntPtr(_hWndOfAttach);
        }

        public void UpdateExtensionWindowUI(int hwnd)
        {
            SetAttachWnd(hwnd);
        }

        /// <summary>
        /// WndBorderHandle stays zero unless CreateWindowBorder has run, so subscribers then
        /// receive 0 for the border.
        /// </summary>
        private void RemoveForegroundWindowEventFun(double x,double y,bool bDragging){
           if(RemoveForegroundWindowEvent != null){
               RemoveForegroundWindowEvent.Invoke(x,y,bDragging,_hWndOfAttach,QuickWndHandle.ToInt32(),WndBorderHandle.ToInt32());
           }
        }

        public void ShowOrHideWnd(bool bShow)
        {
            ShowOrHideQuickPermissionWnd(bShow);
        }

        /// <summary>
        /// Hiding makes the window transparent rather than closing it, so the window and its handle
        /// stay alive.
        /// </summary>
        private void ShowOrHideQuickPermissionWnd(bool bShow)
        {
            if(bShow){
                _quickPermissionWnd.SetBackground(Brushes.Red);
            }
            else{
                _quickPermissionWnd.SetWindowTransparent();
            }         
        }
    }

    /// <summary>
    /// Wraps ConcurrentDictionary so a missing key gives a default value instead of an exception.
    /// </summary>
    public class ThreadSafeDictionaryWrapper<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary;

        public ThreadSafeDictionaryWrapper()
        {
            _dictionary = new ConcurrentDictionary<TKey, TValue>();
        }

        /// <summary>
        /// Last write wins, unlike TryAdd, which returns false and keeps the existing value.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            _dictionary.AddOrUpdate(key, value, (existingKey, oldValue) => value);
        }

        public bool TryAdd(TKey key, TValue value)
        {
            return _dictionary.TryAdd(key, value);
        }
        public void Delete(TKey key)
        {
            _dictionary.TryRemove(key, out _);
        }

        /// <summary>
        /// Absence returns default, null for reference types and 0 for int, which cannot be told
        /// apart from a stored default; TryFind reports presence separately.
        /// </summary>
        public TValue Find(TKey key)
        {
            if (_dictionary.TryGetValue(key, out var value))
            {
                return value;
            }
            return default(TValue); 
        }

        public bool TryFind(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public int Count => _dictionary.Count;

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// ConcurrentDictionary.Keys and Values return snapshots, so later changes do not show up
        /// in a list already taken.
        /// </summary>
        public IEnumerable<TKey> GetKeys()
        {
            return _dictionary.Keys;
        }

        public IEnumerable<TValue> GetAllValues()
        {
            return _dictionary.Values;
        }
    }
    
}
