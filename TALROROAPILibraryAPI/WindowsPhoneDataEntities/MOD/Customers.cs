using System;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>A customer's profile as the customer-info call returns it.</summary>
    public interface ICustomers
    {
        long CustomerID { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string EmailAddress { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string Stated { get; set; }
        string Zip { get; set; }
        string CountryID { get; set; }
        string HomePhoneNumber { get; set; }
        string CellPhoneNumber { get; set; }
        string ReferalID { get; set; }
        string UserType { get; set; }
        long ParentID { get; set; }
        DateTime CreatedTime { get; set; }
        string Cash { get; set; }
        string URL { get; set; }
        /// <summary>The session the customer's API calls use.</summary>
        string SesID { get; set; }
    }

    public class Customers : ICustomers
    {
        public long CustomerID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Stated { get; set; }
        public string Zip { get; set; }
        public string CountryID { get; set; }
        public string HomePhoneNumber { get; set; }
        public string CellPhoneNumber { get; set; }
        public string ReferalID { get; set; }
        public string UserType { get; set; }
        public long ParentID { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Cash { get; set; }
        public string URL { get; set; }
        public string SesID { get; set; }
    }
}
