/*
 * Process-wide singleton holding the signed-in customer, reseller info, session ID and two ID
 * strings, along with flags for running as a store app and for full-text search support.
 * WebDAVSettings reads CurrentCustomer from it to substitute placeholders and to filter drive
 * entries.
 */
using System;
using TALRORO.Common;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.Common.Util;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace TALRORO.DriveMapping.Code {
    public class WebDAVSystem : Singleton<WebDAVSystem> {
        
        bool isStoreApp = false;
        /// <summary>
        /// While this is null, WebDAVSettings keeps all parsed entries unfiltered.
        /// </summary>
        public Customer CurrentCustomer = null;
        public ResellerInfo resellerInfo = null;
        public String SessionID { get; set; }

        /// <summary>
        /// Holds the literal text 'RefID' until it is assigned.
        /// </summary>
        private string refID = "RefID";
        public string RefID {
            get {
                return refID;
            }
            set {
                refID = value;
            }
        }

        private string srcID = "SrcID";
        public string SrcID {
            get {
                return srcID;
            }
            set {
                srcID = value;
            }
        }

        bool bSupportFullTextSearch = false;

        /// <summary>
        /// Base-class initialization hook; it checks once whether the process runs as a UWP
        /// package.
        /// </summary>
        protected override void Initilize() {
            isStoreApp = StoreHelper.IsRunningAsUwp();
        }


        public bool IsStoreApp {
            get {
                return isStoreApp;
            }
        }
        public bool IsSupportFullTextSearch {
            get {
                return bSupportFullTextSearch;
            }
            set {
                this.bSupportFullTextSearch = value;
            }
        }

    }
}
