namespace WebDAV.SQLiteClient
{
    /// <summary>
    /// One share or publish as the local database keeps it (table ShareFileInfo). Users is the
    /// share's recipients, "ALL_MEMBERS" for a publish; CurrentUserID is the signed-in customer the
    /// row was stored for, CustomerID the share folder's owner.
    /// </summary>
    public class ShareFileInfo
    {
        public long ShareID { get; set; }
        public string ShareName { get; set; }
        public string ShareDescr { get; set; }
        public string SharePassword { get; set; }
        public string Users { get; set; }
        public double PermissionID { get; set; }
        public long ShareChgNotification { get; set; }
        public string Filters { get; set; }
        public string ExpirationDate { get; set; }
        /// <summary>"True" or "False".</summary>
        public string DisableComment { get; set; }
        public long ReShare { get; set; }
        public string Searchable { get; set; }
        public long CurrentUserID { get; set; }
        public long ObjID { get; set; }
        public long CatID { get; set; }
        public string PricePerFile { get; set; }
        public long SubCatID { get; set; }
        public string ShareStatus { get; set; }
        public long CreatorID { get; set; }
        public long CustomerID { get; set; }
        public string ObjPath { get; set; }
        public string CreateTime { get; set; }
        public string ModifyTime { get; set; }
    }
}
