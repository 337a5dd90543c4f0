using System;
using System.Collections.Generic;

namespace TALRORO.Common
{
    /// <summary>The signed-in customer as the log-on and customer-info replies describe it.</summary>
    public class Customer
    {
        public long CustomerID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EmailAddr { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string HomeNumber { get; set; }
        /// <summary>The group account (the log-on's ParentID) and its name.</summary>
        public long GroupID { get; set; }
        public string GroupNameBelongsTo { get; set; }
        public long SubGroupID { get; set; }
        public string SubGroupNameBelongsTo { get; set; }
        public string UserType { get; set; }

        /// <summary>The account type as the profile shows it.</summary>
        public string UserTypeFullDescription
        {
            get
            {
                if (string.IsNullOrEmpty(GroupNameBelongsTo))
                {
                    return UserType;
                }
                return UserType + " (" + GroupNameBelongsTo + (string.IsNullOrEmpty(SubGroupNameBelongsTo) ? "" : " / " + SubGroupNameBelongsTo) + ")";
            }
        }
    }

    /// <summary>The reseller's branding and host, from getresellerinfo.aspx.</summary>
    public class ResellerInfo
    {
        public string CurrentVersion { get; set; }
        public string CompanyName { get; set; }
        public string FullCompanyName { get; set; }
        public string DomainName { get; set; }
        public string WebSiteHost { get; set; }
        public string CopyRight { get; set; }
        public string SiteID { get; set; }
        /// <summary>Relative resource path to the remote file that replaces it.</summary>
        public Dictionary<string, string> DictResources { get; set; }
    }
}
