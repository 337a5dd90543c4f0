/*
 * Parses a drive-mapping settings text into entries of drive letter, remote path and name, then
 * keeps the entries that apply to the current customer. Parse splits the text into blocks.
 * PushParsingResult fills a fresh instance for each block, and when a block ends, ParsePath turns
 * that block's path list into entries in AllPathsToMap. FilterPathsforCurrentUser then copies the
 * matching entries into DefaultPathsToMap, reading the customer from the WebDAVSystem singleton.
 * The parser state (stage, current block, letter sets) lives in fields of the parsing instance,
 * while the public fields describe one mapping entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using System.Web;
using TALRORO.DriveMapping.Code.WebDAV;
using Microsoft.Win32.SafeHandles;
using System.Net.Http;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code {
    public class WebDAVSettings {
        public Char Drive_Letter;
        public string RemotePath;
        public string DriveName;
        public string[] User;
        public DriveMappingSettingUser UserType;

        /// <summary>
        /// Copied from the block. When false, a matched user, subgroup or history entry stops later
        /// plain CLOUD entries from being kept.
        /// </summary>
        public bool ContinueMapDefaultDrives=false;
        /// <summary>
        /// On the parsing instance this becomes true once any block with paths sets it, and this
        /// code never sets it back to false.
        /// </summary>
        public bool MapDefaultDrivesAutomatically = false;
        /// <summary>
        /// Result of Parse: the entries for the current customer, or every parsed entry when no
        /// customer is set.
        /// </summary>
        public List<WebDAVSettings> DefaultPathsToMap;
        private List<WebDAVSettings> AllPathsToMap;
        /// <summary>
        /// Candidate drive letters, inserted from Z down to A. It holds only uppercase letters, so
        /// a lowercase letter in the file counts as not valid.
        /// </summary>
        HashSet<char> dHashset;
        /// <summary>
        /// Digits 0 to 9, consulted only when dHashset is empty.
        /// </summary>
        HashSet<char> tempdHashset;

        string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        string num = "0123456789";

        private WebDAVSettings currWebDAVSetting = null;
        private ParsingStage stage;
        /// <summary>
        /// Raw value of the paths key for one block, as '|'-separated entries.
        /// </summary>
        private string pathsToMap;


        /// <summary>
        /// Raised by ParsePath with the warning text as sender and null event args.
        /// </summary>
        public EventHandler ParsePathErrDelegate;

            /// <summary>
            /// Returns false only for null or empty input. Otherwise it rebuilds the letter sets
            /// and both lists and returns true. The stage field is not reset here, so it carries
            /// over from any earlier call.
            /// </summary>
            public bool Parse(string content) {
            if (string.IsNullOrEmpty(content)) return false;
            List<char> temp = alphabet.ToUpper().ToCharArray().OrderByDescending(va => va).ToList();
            dHashset = new HashSet<char>();
            foreach (var item in temp) {
                if (!dHashset.Contains(item))
                    dHashset.Add(item);
            }
            List<char> atempdHashset = num.ToCharArray().ToList();
            tempdHashset = new HashSet<char>();
            foreach (var item in atempdHashset) {
                if (!tempdHashset.Contains(item))
                    tempdHashset.Add(item);
            }
            StringReader reader = new StringReader(content);

            this.DefaultPathsToMap = new List<WebDAVSettings>();
            this.AllPathsToMap = new List<WebDAVSettings>();


            string str;
            while ((str = reader.ReadLine()) != null) {
                str = str.Trim();
                if (str == "") {//empty line indicates the end of one block. wait for next block
                    if (stage == ParsingStage.Parsing) {
                        ParsePath();
                        this.stage = ParsingStage.Ended;
                    }
                    continue;
                }

                if (str.StartsWith("#")) continue; //skip all comments in setting file

                // Only the first '=' splits the line, so 'key=a=b' gives the value 'a=b', and a
                // trailing '=' gives an empty value.
                int index = str.IndexOf("=");
                if (index==-1) continue;//no "=" found skip this line.

                string key = str.Substring(0, index);
                //handle value with built-in "="
                string value = "";
                if (index < str.Length) {
                    value = str.Substring(index + 1);
                }
                string[] strs = {key, value };
                

                string parameter = strs[0].Trim();
                string val = strs[1].Trim();
                
                // A username or subgroupname line opens a new block even without a blank line
                // before it, so the open block is flushed first. Other keys, including myhistory,
                // add to the current block.
                if (String.Compare(parameter, "username", true) == 0 || String.Compare(parameter, "subgroupname", true) == 0) {
                    // drive for specfic user or user subgroup
                    if (stage == ParsingStage.Parsing) {
                        ParsePath();
                        this.stage = ParsingStage.Ended;
                    }    
                }

                PushParsingResult(parameter, val);
            }
            // Flushes the last block when the text does not end with a blank line.
            if (stage == ParsingStage.Parsing) {
                ParsePath();
                this.stage = ParsingStage.Ended;
            }

            FilterPathsforCurrentUser();



            return true;
        }

        /// <summary>
        /// Entries are visited in descending UserType order, and OrderByDescending is stable, so
        /// file order holds within a type. A matched user, subgroup or history entry whose
        /// ContinueMapDefaultDrives is false sets useCloudSetting to false, which skips only the
        /// CLOUD entries visited after it. Entries of any other type are kept without a user check.
        /// </summary>
        private void FilterPathsforCurrentUser(){
            bool useCloudSetting = true;
            if (WebDAVSystem.Instance.CurrentCustomer == null) {
                LogUtil.LogError("FilterPathsforCurrentUser, WebDAVSystem.Instance.CurrentCustomer == null");
                this.DefaultPathsToMap = this.AllPathsToMap;
                return;
            }

            // For username and history entries this value is only checked for being non-empty. The
            // matching itself uses the customer's Username and EmailAddr.
            string username = WebDAVConfigHelper.Singleleton.GetValue("Username");

            var list = this.AllPathsToMap.OrderByDescending(key1 => key1.UserType);
            foreach (WebDAVSettings item in list) {
                DirInfo info = new DirInfo();
                info.driveLetter = item.Drive_Letter.ToString();
                info.driveName = item.DriveName;
                info.cloudPath = StringUtil.FormatPath(item.RemotePath).Replace("/", "\\");
                info.userType = item.UserType;

                if (item.UserType == DriveMappingSettingUser.CLOUD) {
                    if (!useCloudSetting) continue;
                } else if (item.UserType == DriveMappingSettingUser.CLOUD_USERNAME || item.UserType == DriveMappingSettingUser.CLOUD_SUBGROUP || item.UserType == DriveMappingSettingUser.CLOUD_HISTORY) {
                    string userToMatch = username;
                    // Subgroup entries match against the customer's subgroup name instead.
                    if (item.UserType == DriveMappingSettingUser.CLOUD_SUBGROUP) {
                        userToMatch = WebDAVSystem.Instance.CurrentCustomer.SubGroupNameBelongsTo;
                    }

                    if (String.IsNullOrEmpty(userToMatch)) continue;
                    bool matched = false;
                    for (var x = 0; item.User != null && x < item.User.Length; x++) {
                        if (item.UserType == DriveMappingSettingUser.CLOUD_SUBGROUP) {
                            LogUtil.LogInfo("Parse Cloud WebDAVSettings for subgroup:" + userToMatch + ", " + item.User[x]);
                            if (string.Compare(userToMatch, item.User[x], true) != 0) continue;
                            matched = true;
                            break;
                        } else {
                            LogUtil.LogInfo("Parse Cloud WebDAVSettings for user:" + userToMatch + ", " + item.User[x]);
                            // The comparison ignores case, and either the customer's username or
                            // their email may appear in the list.
                            if (string.Compare(WebDAVSystem.Instance.CurrentCustomer.Username, item.User[x], true) == 0 || String.Compare(WebDAVSystem.Instance.CurrentCustomer.EmailAddr, item.User[x], true) == 0) {
                                matched = true;
                                break;
                            }
                        }
                    }

                    if (!matched) {
                        continue;
                    }

                    if (!item.ContinueMapDefaultDrives) {
                        useCloudSetting = false;
                    }
                } 
                
                List<WebDAVSettings> removeListItems = new List<WebDAVSettings>();
                bool notAddToDefaultPath = false;
                // Remote paths are compared without regard to case. An accepted CLOUD_USERNAME
                // entry for the same path is replaced by the new item; any other accepted entry
                // for it keeps its place, and the new item is dropped. Example: accepted
                // CLOUD_USERNAME '\Team' on T, new '\team' on S: T is removed and S is added.
                foreach (WebDAVSettings esitingV in this.DefaultPathsToMap) {
                    if (esitingV != null
                        && String.Compare(esitingV.RemotePath, item.RemotePath, true) == 0) {
                        if (esitingV.UserType == DriveMappingSettingUser.CLOUD_USERNAME) {
                            // overwrite drive for same remote folder
                            LogUtil.LogInfo($"Try to map drive: overwrite existing drive, exist same drive:{esitingV.Drive_Letter}, {esitingV.RemotePath}, will be removed.");
                            removeListItems.Add(esitingV);
                        } else {
                            //stop adding this drive if exist same remote folder
                            LogUtil.LogInfo($"Try to map drive: ignored, exist same drive:{esitingV.Drive_Letter}, {esitingV.RemotePath}");
                            notAddToDefaultPath = true;
                            break;
                        }
                    }
                }

                // Removals are applied only after the scan, because the list can't be changed
                // while it is being enumerated. They are discarded if the item is dropped.
                if (!notAddToDefaultPath) {
                    foreach (WebDAVSettings esitingV in removeListItems) {
                        this.DefaultPathsToMap.Remove(esitingV);
                    }
                    this.DefaultPathsToMap.Add(item);
                }
            }
        }

        /// <summary>
        /// Each '|'-separated entry has the form remotePath:letter:name. For example,
        /// '\Share\$USERNAME$:H:Home' gives the path '\Share\' followed by the username, letter H
        /// and name Home.
        /// </summary>
        private void ParsePath() {//user custom path
            // A block with no paths key adds nothing.
            if (string.IsNullOrEmpty(currWebDAVSetting.pathsToMap)) return;
            string[] str = currWebDAVSetting.pathsToMap.Trim().Split('|');
            foreach (var var in str) {
                string[] strs = var.Split(':');
                if (strs == null || strs.Length == 0) continue;
                char driver;
                string remotePath = strs[0];
                // Only entries containing a backslash are used; all others are skipped.
                if (var.Contains(@"\")) {
                    driver = ' ';
                    // A missing or empty letter field leaves a blank, which is reassigned below.
                    if (strs.Length >= 2 && strs[1].Length > 0)
                        driver = strs[1][0];
                    string driveName = "";
                    if (strs.Length >= 3)
                        driveName = strs[2];

                    if (WebDAVSystem.Instance.CurrentCustomer != null) {
                        if (WebDAVSystem.Instance.CurrentCustomer != null) {
                            // The placeholders are replaced only when a customer is set; otherwise
                            // they stay as literal text.
                            remotePath = remotePath.Replace("$USERNAME$", WebDAVSystem.Instance.CurrentCustomer.Username);
                            remotePath = remotePath.Replace("$EMAIL$", WebDAVSystem.Instance.CurrentCustomer.EmailAddr);
                        }
                    }

                    // A blank letter, or one not in dHashset (such as a lowercase letter or a
                    // digit), is replaced. A valid explicit letter is kept even if an earlier
                    // entry already uses it. Example: with Z and Y already taken, a blank letter
                    // becomes X.
                    if (driver == ' ' || !dHashset.Contains(driver)) {
                        if (dHashset.Count == 0) { //no any avaliable letter
                            if (tempdHashset.Count == 0) {
                                string errMsg = ResManager.GetResString("NoAvaliableLetterWarnMsg");
                                if (ParsePathErrDelegate != null)
                                    ParsePathErrDelegate(errMsg, null);
                                // Returning here stops the rest of the path list, not just this
                                // entry.
                                return;
                            } else {
                                if (!tempdHashset.Contains(driver)) {
                                    driver = tempdHashset.First();
                                }
                            }
                        }
                        else {
                            // The highest letter that no earlier entry holds, so unnamed entries do not share one.
                            driver = dHashset.FirstOrDefault(l => !AllPathsToMap.Any(p => p.Drive_Letter == l), dHashset.First());
                        }
                    }
                    // The entry inherits the user list, type and flags of its block, so every
                    // entry from one block shares them.
                    AllPathsToMap.Add(new WebDAVSettings {
                        Drive_Letter = driver,
                        RemotePath = remotePath.Trim(),
                        DriveName = driveName,
                        MapDefaultDrivesAutomatically = currWebDAVSetting.MapDefaultDrivesAutomatically,

                        User = currWebDAVSetting.User,
                        UserType = currWebDAVSetting.UserType,
                        ContinueMapDefaultDrives = currWebDAVSetting.ContinueMapDefaultDrives,
                    });

                    if (currWebDAVSetting.MapDefaultDrivesAutomatically) MapDefaultDrivesAutomatically = currWebDAVSetting.MapDefaultDrivesAutomatically;
                }
            }
        }

        /// <summary>
        /// Keys match without regard to case. Unknown keys are ignored, but they still open a
        /// block, and a repeated key overwrites the earlier value.
        /// </summary>
        private void PushParsingResult(string key, string value) {
            if (stage == default(ParsingStage) || stage == ParsingStage.Ended) {
                currWebDAVSetting = new WebDAVSettings();
                stage = ParsingStage.Parsing;
            }

            switch (key.ToLower()) {
                case "userpathstomap":
                // Both spellings set the same paths value.
                case "defaultpathstomap":
                    currWebDAVSetting.pathsToMap = value;
                    break;

                case "mapuserdrivesautomatically":
                case "mapdefaultdrivesautomatically":
                    // Any value other than 'true', in any case, means false.
                    currWebDAVSetting.MapDefaultDrivesAutomatically = value.Trim().ToLower() == "true";
                    break;
                case "continuemapdefaultdrives":
                    currWebDAVSetting.ContinueMapDefaultDrives= value.Trim().ToLower() == "true";
                    break;
                case "username":
                    currWebDAVSetting.User = value.StrToStrArray(',');
                    currWebDAVSetting.UserType = DriveMappingSettingUser.CLOUD_USERNAME;
                    break;
                case "subgroupname":
                    currWebDAVSetting.User = value.StrToStrArray(',');
                    currWebDAVSetting.UserType = DriveMappingSettingUser.CLOUD_SUBGROUP;
                    break;
                case "myhistory":
                    // In the filter, history entries are matched the same way as username entries.
                    currWebDAVSetting.User = value.StrToStrArray(',');
                    currWebDAVSetting.UserType = DriveMappingSettingUser.CLOUD_HISTORY;
                    break;
            }
        }
    }
}
