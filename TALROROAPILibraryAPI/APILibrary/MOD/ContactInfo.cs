using System;
using System.Collections.Generic;

namespace TALRORO.APILibrary.MOD
{
    public class ContactInfo
    {
        public long ContactID { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Addressline1 { get; set; }
        public string Addressline2 { get; set; }
        public string City { get; set; }
        public int StateID { get; set; }
        public string Zip { get; set; }
        public int CountryID { get; set; }
        public string HomePhoneNumber { get; set; }
        public string CellPhoneNumber { get; set; }
        public string WorkPhoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string CreateTime { get; set; }
        public string Note { get; set; }
        public long PhotoID { get; set; }
    }

    public class ContactGroupInfo
    {
        public long GroupID { get; set; }
        public string GroupName { get; set; }
        /// <summary>The group's contacts, once they are fetched.</summary>
        public List<ContactInfo> contactList { get; set; } = new List<ContactInfo>();
    }

    /// <summary>A member of the signed-in user's group account.</summary>
    public class GroupMemberInfo
    {
        public long CustomerID { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public long ParentID { get; set; }
        public long SubGroupID { get; set; }
    }

    /// <summary>The access code of a device.</summary>
    public class DeviceAuthCodeInfo
    {
        public string AuthCodeID { get; set; }
    }
}
