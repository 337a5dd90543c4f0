/*
 * Runs the local device as the camera side of remote-control sessions. StartWebRTC opens a
 * signaling connection, and its events are forwarded to the public Action fields that the caller
 * sets. When the server asks for a session, OnCreateSession builds a WebRTCSender, wires its
 * callbacks back into this class, and tags it with the session ID remembered from the accepted
 * code-and-password check. Live sessions sit in the server's UserList, first keyed by viewer ID
 * plus camera ID and then re-keyed by token ID in UpdateUserList; most public methods find a
 * session by scanning that list for a token. Clipboard text from the local machine is broadcast
 * over the data channels, and whether the device may sleep follows how many stored sessions are
 * still uncancelled.
 */
using BusinessLogic.Utils;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using Newtonsoft.Json;
using Avalonia.Logging;
using NativeRTCBridge;
using Newtonsoft.Json.Linq;
using PlatformAbstraction;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BusinessLogic.WebRTC;
using BusinessLogic.WebRTC.Transfer.filefolder;
using TALRORO.Common.WebRTC;
using TALRORO.Common.WebRTC.SignalRConnHub;
using static TALRORO.Common.WebRTC.WebRTCServerSignalR;
using System.Text.Json;
using Avalonia.Media.Imaging;
using BusinessLogic.WebRTC.Clipboard;
using System.Text.Json.Nodes;

namespace CommonRemoteControl
{
    public class WebRTCModel : IDisposable
    {
        /// <summary>
        /// Camera entries handed to the signaling server; StartWebRTC appends one entry for the
        /// local device on each call, and nothing here clears the list.
        /// </summary>
        private List<TALRORO.Common.WebRTC.WebRTCServerSignalR.CameraSource> CamList = new List<TALRORO.Common.WebRTC.WebRTCServerSignalR.CameraSource>();
        /// <summary>
        /// Static, so one native conductor is shared by every instance in the process; it is
        /// created by the first instance built on a platform other than iOS or Android, and stays
        /// null on those two.
        /// </summary>
        private static NativeRTCBridge.ManagedConductor managedConductor;
        /// <summary>
        /// Screen index and share type passed to each new session in OnCreateSession;
        /// ChangeScreenOption updates them, which affects only sessions created afterwards.
        /// </summary>
        private int shareIndex = 1;
        private int shareType = 1;
        private string localDeviceID;
        /// <summary>
        /// Null until StartWebRTC runs and again after Dispose; many methods below read it
        /// directly, so they must only be called after StartWebRTC.
        /// </summary>
        private OBTARIOWebRTCServerSignalR webRTCServer;
        /// <summary>Viewer ID plus camera ID: the session its code and password were accepted with.</summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> acceptedSessions = new();
        public Action<string,string> OnReceiveMessage;
        public Action<string,string > GotViewID;
        public Action<string,string > GotCamStatu;
        public Action<bool> UpdateSignalState;
        public Action<bool> OnRegisted;
        public Action<string, string, string, string, string, string> CheckCodePassword;
        public Action<string,string , string, string, string, string> handleMediaRequest;
        public Action<string, string, TALRORO.Common.WebRTC.SignalRConnHub.CallResult> FailToSendMsg;
        public Action<bool> IsDisconnected;
        public Action<string, bool, string, string> OnConnected;
        public Action<string, string, TALRORO.Common.WebRTC.SignalRConnHub.CheckDeviceIDAction, string> IsRemoteIDOnline;
        public Action<string,bool, bool> OnRemoveWebRTCSession;
        public Action<string> OnCheckTokenID;
        public Action<bool, string,string> ChangeCallStatus;
        public Action<int, int, int> OnShareDeviceStatusChange;
        public Action<int, int> OnUpdateToNormal;
        public Action<string, string> OnCloseAuthCodeCheck;
        public Action<bool,bool> AllowSleep;
        public Action<string, ObservableCollection<FileInfoItem>>  GotFilesList;
        public Action<string, string> OnShowMessageBox;

        //cilpboard-start
        public event EventHandler<ClipboardEventArgs> PushClipboardToControlled;


        /// <summary>
        /// Handles local clipboard changes raised by the hidden clipboard window. Empty text is
        /// ignored, and text already held in either the controlled-side or the viewer-side queue is
        /// not sent again.
        /// </summary>
        public void OnClipboardDataUpdated(object sender, ClipboardEventArgs e)
        {
            string data = e.ClipboardData;

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            bool dataExistsInQueue1 = CBHiddenWindow.CheckIfDataExists(CBHiddenWindow.controlledSideQueue, data);
            bool dataExistsInQueue2 = CBHiddenWindow.CheckIfDataExists(CBHiddenWindow.viewerSideQueue, data);

            if (!dataExistsInQueue1 && !dataExistsInQueue2)
            {
                // The encoded text goes two ways: to the viewers as
                // {"type":"clipboard","content":...} over the data channel with "all" as the
                // token, and to the controlled side through PushClipboardToControlled.
                string encoded_info = StringUtil.EncodeMessage(data);
                JObject message = new()
                {
                    ["type"] = "clipboard",
                    ["content"] = encoded_info
                };
                SendDataChannal(JsonConvert.SerializeObject(message),"all");
                PushClipboardToControlled?.Invoke(this, new ClipboardEventArgs(encoded_info));
                LogUtil.LogInfo("-- #CB# -- Send to controlled and viewers : OnClipboardDataUpdated -- ");
            }

        }





        //cilpboard-end

        public WebRTCModel(string ID, int index, int type)
        {
            localDeviceID = ID;
            shareIndex = index;
            shareType = type;

            // The clipboard event is static, so this subscription keeps the instance reachable
            // until Dispose removes it.
            CBHiddenWindow.ClipboardDataUpdated += OnClipboardDataUpdated;

            // Only the instance that finds the conductor null creates it; later instances reuse it
            // and attach no video-source handler of their own.
            if (managedConductor == null)
            {
                if (!OperatingSystem.IsIOS() && !OperatingSystem.IsAndroid())
                {
                    managedConductor = WebRTCManager.GetInstance().GetWebRTCConductor(0, 0);

                    // The lambda captures this instance, so each video-source change raises the
                    // OnShareDeviceStatusChange of the instance that created the conductor, with
                    // the new status, source type and source index.
                    managedConductor.OnVideoSrcChanged += (oldStatus, newStatus, srcType, srcIndex) =>
                    {
                        LogUtil.LogInfo($"Video Source changed, oldStatus={oldStatus}, newStatus={newStatus}, srcType={srcType}, srcIndex={srcIndex}");
                        if (OnShareDeviceStatusChange != null)
                        {
                            OnShareDeviceStatusChange(newStatus, srcType, srcIndex);
                        }
                    };
                }
              
            }      
        }

        /// <summary>
        /// Connect to Signaling server.
        /// </summary>
        public void StartWebRTC()
        {
            try
            {
                // Calling StartWebRTC again disposes the previous connection first, so the model
                // holds one signaling connection at a time.
                if (webRTCServer != null)
                {
                    webRTCServer.Dispose();
                    webRTCServer = null;
                }

                string[] StunUri = new string[1];

                // The local device is offered as a single 640 by 480 camera whose ID is the local
                // device ID; OnCreateSession requests the same size.
                TALRORO.Common.WebRTC.WebRTCServerSignalR.CameraSource cam = new TALRORO.Common.WebRTC.WebRTCServerSignalR.CameraSource();
                cam.name = "test";
                cam.ID = localDeviceID;
                cam.width = 640;
                cam.height = 480;
                CamList.Add(cam);
                webRTCServer = new OBTARIOWebRTCServerSignalR("camera", StunUri, CamList, true,
                    TALRORO.Common.APIUtil.APIConfigBase.UserAgent);
                // OnCreateSession and RegisterCameraIDs do their work in this class; the other
                // handlers pass their arguments on to the matching public Action.
                webRTCServer.OnCreateSession += OnCreateSession;
                webRTCServer.Registed += Registed;
                webRTCServer.RegisterCameraIDs += RegisterCameraIDs;
                webRTCServer.GotViewID += gotViewID;
                webRTCServer.GotCamStatu += gotCamStatu;
                webRTCServer.FailToSendMsg += failToSendMsg;
                webRTCServer.UpdateSignalState += updateSignalState;
                webRTCServer.OnReceiveMessage += onReceiveMessage;
                webRTCServer.Disconnected += disconnected;
                webRTCServer.OnCheckAuthCodePassword += onCheckAuthCodePassword;
                webRTCServer.GotRemoteIDOnline += gotRemoteIDOnline;
                webRTCServer.CloseAuthCodeCheck += closeAuthCodeCheck;
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }
           
        }

        public void ReConnectSignal()
        {
            // Does nothing before StartWebRTC or after Dispose, when there is no connection to
            // reconnect.
            if(webRTCServer != null)
            {
                webRTCServer.ReConnectConn();
            }          
        }
        
        private void gotRemoteIDOnline(string authCode,string password, CheckDeviceIDAction checkDeviceIDAction,string msg)
        {
            if(IsRemoteIDOnline != null)
            {
                IsRemoteIDOnline(authCode, password, checkDeviceIDAction, msg);
            }
        }

        private void closeAuthCodeCheck(string cameraID, string remoteID)
        {
            if (OnCloseAuthCodeCheck != null)
            {
                OnCloseAuthCodeCheck(cameraID, remoteID);
            }
        }

        private void disconnected(bool result)
        {
            if (IsDisconnected != null)
            {
                IsDisconnected(result);
            }
        }

        private void onReceiveMessage(string dstCameraID, string payload)
        {
            if (OnReceiveMessage != null)
            {
                OnReceiveMessage(dstCameraID, payload);
            }
        }

        /// <summary>
        /// Records the session ID of a connect request before handing the check to the UI, so that
        /// OnCreateSession can later tag the matching session with it.
        /// </summary>
        private void onCheckAuthCodePassword(string payload, string viewID, string dstCameraID, string remoteAuthCode, string remoteName, string session)
        {
            // The payload is parsed as JSON and its "action" read as a nullable int, so a missing
            // action compares unequal and nothing is recorded; only connect actions are stored.
            if ((int?)JObject.Parse(payload)["action"] == (int)CheckDeviceIDAction.Connect)
            {
                // Keyed by viewer ID then camera ID, the order OnCreateSession looks it up in:
                // viewer "V1" and camera "C9" give "V1C9". A repeated request for the same pair
                // overwrites the older session ID.
                acceptedSessions[viewID + dstCameraID] = session;
            }
            if (CheckCodePassword != null)
            {
                CheckCodePassword(payload, viewID, dstCameraID, remoteAuthCode, remoteName, session);
            }
        }

        private void updateSignalState(bool state)
        {
            // IsConnect is set before the UI is told, so a listener reading it inside
            // UpdateSignalState sees the new state.
            this.IsConnect = state;
            if(UpdateSignalState != null)
            {
                UpdateSignalState(state);
            }

        }
        public bool IsConnect = false;
        private void gotViewID(string camID,string viewID)
        {
            GotViewID(camID, viewID);
        }

        private void gotCamStatu(string camID,string statu)
        {
            GotCamStatu(camID, statu);
        }

        private void failToSendMsg(string camId,string viewerId, TALRORO.Common.WebRTC.SignalRConnHub.CallResult callResult)
        {
            if (FailToSendMsg != null)
            {
                FailToSendMsg(camId, viewerId, callResult);
            }
        }
        /// <summary>
        /// Registration callback
        /// </summary>
        private void Registed(bool isregiste,string[] cameraID)
        {
            // Only the success flag is passed on; the registered camera IDs are not used.
            OnRegisted(isregiste);
        }

        /// <summary>
        /// Callback after camera succeeds in registering with the signaling server
        /// </summary>
        public void RegisterCameraIDs(bool isregister)
        {
            // The local camera is marked connectlanip only when registration succeeded and the
            // signaling connection is up; otherwise no status is sent.
            if (isregister && webRTCServer != null && webRTCServer.isconnect)
            {
                CameraStatus cameraStatus = CameraStatus.connectlanip;
                webRTCServer.UpdateCameraStatus(localDeviceID, cameraStatus);
            }
        }

        public void CheckAuthCode(string authCode, string password, CheckDeviceIDAction checkDeviceIDAction)
        {
            if (webRTCServer != null)
            {
                webRTCServer.VerifyOBTARIOAuthCode(authCode, password, checkDeviceIDAction);
            } 
        }


      
        public void ReportRTCConnectionStatus(params object[] mParams)
        {
            if (webRTCServer != null)
            {
                webRTCServer.reportRTCConnectionStatus(mParams);
            }
            
        }

        /// <summary>
        /// Called by the signaling server when a viewer asks for a session with the local camera.
        /// </summary>
        public void OnCreateSession(TALRORO.Common.WebRTC.WebRTCServerSignalR.CameraSource cam, string remoteID, string s)
        {
            LogUtil.LogInfo("Start to create session.");
            // A session still stored under remote ID plus camera ID is not created twice; once
            // UpdateUserList has moved it to its token key, this check no longer finds it.
            if (webRTCServer.UserList.ContainsKey(remoteID + cam.ID.ToString()))
            {
                return;
            }
            OBTARIOWebRTCSession webRTCSender = new WebRTCSender(remoteID, s, localDeviceID);
            // The sender reports back through these delegates, so sending, user-list bookkeeping,
            // removal and UI notices for the session all run through this class.
            webRTCSender.SendMessage = SendMessage;
            webRTCSender.CheckUserList = CheckUserList;
            webRTCSender.UpdateUserList = UpdateUserList;
            webRTCSender.RemoveWebRTCSession = RemoveWebRTCSession;
            webRTCSender.Connected = connected;
            webRTCSender.CheckTokenID = checkTokenID;
            webRTCSender.HandleMediaRequest = handleRequest;
            webRTCSender.ChangeCallStatus = changeCallStatus;
            webRTCSender.OnUpdateToNormal = onUpdateToNormal;
            webRTCSender.ShowMessageBox = ShowMessageBox;
            // The accepted session is the token the UI (the permission window) knows the session by.
            if (acceptedSessions.TryGetValue(remoteID + cam.ID, out string accepted))
            {
                webRTCSender.TokenID = accepted;
            }
            // The session takes the screen index and share type current at this moment.
            webRTCSender.CreateSession(remoteID, cam, false, 640, 480, shareIndex, shareType);
        }

       

        public void SendMessage(string msg, string cameraID, string viewID)
        {
            webRTCServer.OnSendMessage(msg, cameraID, viewID);
        }

        /// <summary>
        /// Goes through the signaling server, not the data channel, once for each stored session's
        /// camera and viewer pair.
        /// </summary>
        public void SendResetPermission(string msg)
        {
            foreach (var l in webRTCServer.UserList)
            {               
                webRTCServer.OnSendMessage(msg, l.Value.srcCameraID, l.Value.remoteViewerID);
            }
        }
  
        public void SendMessageToCamera(string msg,string cameraID,string viewID)
        {
            webRTCServer.OnSendMessageToCamera( msg,  cameraID,  viewID);
        }
        /// <summary>
        /// The token ID picks the data channel target; the clipboard handler passes "all". Nothing
        /// is sent before StartWebRTC.
        /// </summary>
        public void SendDataChannal(string msg,string tokenID)
        {
            if(webRTCServer != null)
            {
                webRTCServer.OnDataChannalMessage(msg, tokenID);
            }
        }

        /// <summary>
        /// Obtaining the device ID of a video confinement node
        /// </summary>
        public void GetServerViewID(string camID)
        {
            webRTCServer.GetServerViewID(camID);
        }

        /// <summary>
        /// Querying the status of devices
        /// </summary>
        public void GetCamStaus(string camID)
        {
            webRTCServer.getCamStatus(camID);
        }

        /// <summary>
        /// Stores a new session under viewer ID plus camera ID. The first stored session with the
        /// same camera and viewer is cancelled unless already cancelled, and the entry under the
        /// new key is then replaced.
        /// </summary>
        private void CheckUserList(string cameraID, string viewID,OBTARIOWebRTCSession session)
        {
            foreach (var l in webRTCServer.UserList)
            {
                if (l.Value.srcCameraID == cameraID && l.Value.remoteViewerID == viewID)
                {
                    if (l.Value.Cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    l.Value.Cancel.Cancel();
                    break;
                }
            }
            // Indexer assignment adds or overwrites, so an existing entry under this key is
            // replaced.
            webRTCServer.UserList[session.remoteViewerID + session.srcCameraID] = session;
            
        }

        /// <summary>
        /// True when any stored session carrying this token is connected; false for an unknown
        /// token or when its sessions are not connected yet.
        /// </summary>
        public bool CheckIsConnectedByUserself(string tokenID)
        {
            bool isSelfConnect = false;
            foreach (var l in webRTCServer.UserList)
            {
                if (l.Value.TokenID == tokenID && l.Value.isConnected)
                {
                    isSelfConnect = true;
                    break;
                }
            }
            return isSelfConnect;
        }
        /// <summary>
        /// Moves a session from its viewer-plus-camera key to its token key. A session already
        /// stored under that token is removed and cancelled, and the new session is then stored
        /// under the token.
        /// </summary>
        private void UpdateUserList(string tokenID, OBTARIOWebRTCSession session )
        {
            foreach (var l in webRTCServer.UserList)
            {
                // Matching is by the camera and viewer fields, not by key; the entry removed is
                // the viewer-plus-camera one that CheckUserList created.
                if (l.Value.srcCameraID == session.srcCameraID && l.Value.remoteViewerID == session.remoteViewerID)
                {
                    TALRORO.Common.WebRTC.WebRtcSession webRtcSession;
                    webRTCServer.UserList.TryRemove((session.remoteViewerID + session.srcCameraID), out webRtcSession);
                   
                }
                if (l.Key == tokenID)
                {
                    TALRORO.Common.WebRTC.WebRtcSession webRtcSession;
                    webRTCServer.UserList.TryRemove(tokenID, out webRtcSession);
                    if (!webRtcSession.Cancel.IsCancellationRequested)
                    {                      
                        webRtcSession.Cancel.Cancel();
                    }                
                }
            }
            webRTCServer.UserList[tokenID] = session;
        }
        /// <summary>
        /// Cancels each stored session not already cancelled but leaves them in the list;
        /// exceptions are logged, not thrown.
        /// </summary>
        public void RemoveAllSessions()
        {
            try
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (!l.Value.Cancel.IsCancellationRequested)
                    {                    
                        l.Value.Cancel.Cancel();
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }
           
        }

        /// <summary>
        /// With an empty token the session is looked up by viewer ID plus camera ID and only
        /// dropped from the list. With a token the UI is told first, then a still-live session gets
        /// a close message if its channel is open and is cancelled.
        /// </summary>
        public void RemoveWebRTCSession(string tokenID, string cameraID, string viewID, bool isColsedByUser,bool isClosedByRemote)
        {
            try
            {
                if (string.IsNullOrEmpty(tokenID))
                {
                    if (webRTCServer.UserList.ContainsKey(viewID + cameraID))
                    {
                        WebRtcSession webRtcSession;
                        webRTCServer.UserList.TryRemove((viewID + cameraID), out webRtcSession);
                    }
                }
                else
                {
                    if (webRTCServer.UserList.ContainsKey(tokenID))
                    {
                        if (OnRemoveWebRTCSession != null)
                        {
                            OnRemoveWebRTCSession(tokenID, isColsedByUser, isClosedByRemote);
                        }
                        WebRtcSession webRtcSession;
                        webRTCServer.UserList.TryRemove(tokenID, out webRtcSession);
                        if (!webRtcSession.Cancel.IsCancellationRequested)
                        {
                            if (webRtcSession.IsDataChannelOpen())
                            {
                                // The close message is {"type":"close"} with a description, and it
                                // is sent before the session is cancelled.
                                JObject message = new JObject();
                                message["type"] = "close";
                                message["des"] = "CMD: Terminate Connection!";
                                webRtcSession.DataChannelSendText(JsonConvert.SerializeObject(message));
                            }

                            webRtcSession.Cancel.Cancel();
                        }
                    }
                }

                // Sleep is allowed again once no stored session is live; an empty list counts as
                // none live, so removing the last session re-enables sleep.
                bool flag = true;
                foreach (var l in webRTCServer.UserList)
                {
                    if (!l.Value.Cancel.IsCancellationRequested)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag == true)
                {
                    if (AllowSleep != null)
                    {
                        AllowSleep(true, true);
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }        
        }
        /// <summary>
        /// Tells a live session's viewer over the data channel that a voice call is starting or
        /// stopping; nothing is sent if the token is unknown, the session is cancelled or its
        /// channel is closed.
        /// </summary>
        public void ChangeSessionCall(string tokenID,bool status)
        {
            try
            {
                if (webRTCServer.UserList.ContainsKey(tokenID))
                {
                    WebRtcSession webRtcSession = webRTCServer.UserList[tokenID];
                    if (!webRtcSession.Cancel.IsCancellationRequested)
                    {
                        if (webRtcSession.IsDataChannelOpen())
                        {
                            JObject message = new JObject();
                            message["type"] = "mediaCall2";
                            message["subType"] = "voice";
                            message["deviceStatu"] = "0";
                            message["deviceStatuDes"] = "";
                            // Starting sends code "-1" with this device's configured name as the
                            // description; stopping sends code "-2" with a fixed description.
                            if (status)
                            {
                                message["code"] = "-1";
                                message["des"] = AppDataPath.Instance.Conf.DeviceName;
                            }
                            else
                            {
                                message["code"] = "-2";
                                message["des"] = "stop-34";
                            }
                           
                            webRtcSession.DataChannelSendText(JsonConvert.SerializeObject(message));
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>
        /// Only sessions marked as calling switch microphone, and StartCall sets that mark; the
        /// speaker method below follows the same rule.
        /// </summary>
        public void ChangeListMicIndex(int micIndex)
        {
            try
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (l.Value.isCalling)
                    {
                        l.Value.ChangeAudioMicrophone(micIndex);
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
        public void ChangeListSpeakerIndex(int speakerIndex)
        {
            try
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (l.Value.isCalling)
                    {
                        l.Value.ChangeAudioSpeaker(speakerIndex);
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
        /// <summary>
        /// Enables the microphone of a live session and marks it as calling, so later microphone
        /// and speaker changes apply to it; unknown or cancelled sessions are left alone.
        /// </summary>
        public void StartCall(string tokenID)
        {
            try
            {
                if (webRTCServer.UserList.ContainsKey(tokenID))
                {
                    WebRtcSession webRtcSession = webRTCServer.UserList[tokenID];
                    if (!webRtcSession.Cancel.IsCancellationRequested)
                    {                      
                            webRtcSession.EnableMicrophone(1);
                            webRtcSession.isCalling = true;                      
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
        /// <summary>
        /// OnConnected is raised for every result, including false, before the sleep check below.
        /// </summary>
        private void connected(string TokenID,bool result,string  srcCameraID, string remoteViewerID)
        {
            if(OnConnected != null)
            {
                OnConnected(TokenID, result, srcCameraID, remoteViewerID);
            }
            // Sleep is forbidden when each live session carries this token. Example: live sessions
            // A and B and a connect for B gives no call, since A is live and differs; with only B
            // live, or none live, AllowSleep(false, false) is called.
            bool flag = true;
            foreach (var l in webRTCServer.UserList)
            {
                if (!l.Value.Cancel.IsCancellationRequested)
                {
                    if (l.Value.TokenID != TokenID)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            if(flag == true)
            {
                if(AllowSleep != null)
                {
                    AllowSleep(false, false);
                }               
            }
        }

        private void checkTokenID(string id)
        {
            if(OnCheckTokenID != null)
            {
                OnCheckTokenID(id);
            }
        }

        private void handleRequest(string Type, string subType, string tokenID, string remoteDeviceDes, string srcCameraID, string remoteViewerID)
        {
            if(handleMediaRequest != null)
            {
                handleMediaRequest(Type,subType,tokenID, remoteDeviceDes, srcCameraID,remoteViewerID);
            }
        }

        private void changeCallStatus(bool status,string tokenID,string resultCode)
        {
            if(ChangeCallStatus != null)
            {
                ChangeCallStatus(status,tokenID,resultCode);
            }
        }

        private void onUpdateToNormal(int type, int index)
        {
            if(OnUpdateToNormal != null)
            {
                OnUpdateToNormal(type,index);
            }
        }

        private void ShowMessageBox(string msg, string path)
        {
            if (OnShowMessageBox != null)
            {
                OnShowMessageBox(msg,path);
            }
        }
        /// <summary>
        /// Drops the first view-list entry with this session ID and stops there, so enumeration
        /// does not go on over the changed collection; an unknown ID leaves the list unchanged.
        /// </summary>
        public void RemoveViewerPlayTime(string sessionID)
        {
            foreach(var l in webRTCServer.RemoteViewList)
            {
                if(l.sessionID == sessionID)
                {
                    webRTCServer.RemoteViewList.Remove(l);
                    break;
                }
            }
            LogUtil.LogInfo($"Finish to remove viewlist");
        }

        public void ChangeScreenOption(int index,int type)
        {
            shareIndex = index;
            shareType = type;
        }
        /// <summary>
        /// Switches the source of each connected session with this token. The index is also used as
        /// a window handle: a minimized window is restored and the UI told through OnUpdateToNormal
        /// before the session switches to it.
        /// </summary>
        public void ChangeVideoSource(int index,string tokenID,int type)
        {
            if(webRTCServer != null)
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (l.Value.TokenID == tokenID && l.Value.isConnected)
                    {
                        IntPtr winId = new IntPtr(index);
                        var appWinManager = AppWindowInstance.Instance.appWinManager; 
                        if (true == appWinManager.IsMinimized(winId))
                        {
                            appWinManager.CaptureRestore(index);
                            if (OnUpdateToNormal != null)
                            {
                                OnUpdateToNormal(type, index);
                            }
                        }
                        l.Value.ChangeVideoSource(index, type);
                    }
                }
            }
        }

        /// <summary>
        /// What the device's user now lets the viewer of this session use (its permission window):
        /// keyboard and mouse, and the microphone for a voice call.
        /// </summary>
        public void UpdatePermission(Permission permission, string tokenID)
        {
            if (webRTCServer != null)
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (l.Value.TokenID == tokenID)
                    {
                        l.Value.Ability.KBMouse = permission.KeyboardMouse;
                        l.Value.Ability.Microphone = permission.Microphone;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the window IDs and index to each connected session with this token; the index is
        /// 1 when the caller omits it.
        /// </summary>
        public void SetSecureDisplay(string windowIDs, string tokenID,int index = 1)
        {
            if (webRTCServer != null)
            {
                foreach (var l in webRTCServer.UserList)
                {
                    if (l.Value.TokenID == tokenID && l.Value.isConnected)
                    {
                        l.Value.SetSecureDisplay( windowIDs,index);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the static clipboard event and disposes the signaling connection; the
        /// shared static conductor is not touched.
        /// </summary>
        public void Dispose()
        {
            CBHiddenWindow.ClipboardDataUpdated-= OnClipboardDataUpdated;
            if (webRTCServer != null)
            {
                webRTCServer.Dispose();
                webRTCServer = null;
            }
        }
   

        /// <summary>
        /// Sends the listing request only to the first session with this token and an open data
        /// channel; if none matches, nothing is sent, and no reply is returned here.
        /// </summary>
        public void RequireGetRemoteFilesList(string tokenID,string path,SearchFilesList.FileAction fileAction)
        {
            ObservableCollection<FileInfoItem> files = new ObservableCollection<FileInfoItem> (); 
            foreach (var l in webRTCServer.UserList)
            {

                if (l.Value.TokenID == tokenID && l.Value.IsDataChannelOpen())
                {                 
                    JObject json = new JObject();
                    json["type"] = "getFilesList";
                    json["path"] = path;
                    json["action"] = fileAction.ToString();
                    l.Value.DataChannelSendText(JsonConvert.SerializeObject(json));
                	break;
                }
            }
          
        }

        /// <summary>
        /// Sends a download request naming the viewer-side path and the requested path to the first
        /// session with this token and an open channel; if none matches, nothing is sent.
        /// </summary>
        public void RequireDownloadFile(string tokenID, string viewerPath, string requirePath)
        {
            ObservableCollection<FileInfoItem> files = new ObservableCollection<FileInfoItem>();
            foreach (var l in webRTCServer.UserList)
            {

                if (l.Value.TokenID == tokenID && l.Value.IsDataChannelOpen())
                {
                    JObject json = new JObject();
                    json["type"] = "download";
                    json["viewerPath"] = viewerPath;
                    json["requirePath"] = requirePath;
                    l.Value.DataChannelSendText(JsonConvert.SerializeObject(json));
                    break;
                }
            }

        }

        /// <summary>
        /// Looks up only the token key, so a session still stored under viewer ID plus camera ID is
        /// not found.
        /// </summary>
        public bool IsContain(string tokenID)
        {
            if(webRTCServer.UserList.ContainsKey(tokenID ))
            {
                return true;
            }
            return false;
        }
    }
}
