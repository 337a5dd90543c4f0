/*
 * Loads the contacts in one contact group and maps the numbered reply keys into ContactInfo
 * objects. The group ID given to the constructor is sent along with an empty contactID.
 * EndRequestToServer checks RETURN_STATUS and treats a short reply as no data. It then works out
 * how many records the reply holds and reads them before calling ActionCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;
using TALRORO.APILibrary.MOD;

namespace TALRORO.APILibrary.API
{
    class APIGetContactsByGroup : APIBase<List<ContactInfo>>
    {
        private string _groupID;
        public APIGetContactsByGroup(long groupID)
        {
            // Kept as text, since it is used only to build the query.
            _groupID = groupID.ToString();
        }

        public override void SendRequestToServer()
        {
            string Urlparam = GetUrlWithSessionID(APIURLsPool.API_GetContactsURL);

            Urlparam += "&contactGroupID=" + _groupID;
            // contactID is sent empty, so the request names only the group.
            Urlparam += "&contactID=";

            BeginSendRequest(Urlparam);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<ContactInfo>> fres = new FuncResult<List<ContactInfo>>();
            List<ContactInfo> lstContact = null;
            if (fRet.Result)
            {
                string status = "";
                if ( mapResults.TryGetValue("RETURN_STATUS",out status))
                {
                    fres.status = Int32.Parse(status);
                    fRet.status = Int32.Parse(status);
                    if (status != "0")
                    {
                        // Any non-zero code is reported on fRet as not logged on.
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else if (mapResults.Count <= 3) //返回无数据
                    {
                        // Three or fewer keys give ObjValue null, not an empty list.
                        fres.Result = true;
                        fres.ObjValue = null;
                    }
                    else
                    {
                        int objNum = 0;
                        string objNumKey = "RETURN_OBJNAME_NUM";
                        string suffix = "";
                        string prefix = "RETURN_";
                        // The record count comes from RETURN_OBJNAME_NUM when present; otherwise
                        // it is found by probing the CONTACTID keys.
                        if (mapResults.ContainsKey(objNumKey))
                        {
                            objNum = StringUtil.StrToInt(mapResults[objNumKey], 0);
                        }
                        else
                        {
                            // Probing tries RETURN_CONTACTID, RETURN_CONTACTID_1,
                            // RETURN_CONTACTID_2 and so on, and steps back one on the first miss,
                            // so objNum ends as the last present index. With keys 0 and 1 present
                            // and 2 missing, objNum goes 0, 1, 2, then back to 1. If
                            // RETURN_CONTACTID is missing, objNum ends at -1 and the list is
                            // empty. mapResults.Count caps the probes.
                            for (int j = 0; j < mapResults.Count; j++)
                            {
                                string contactIDKEY = prefix + "CONTACTID_" + objNum.ToString(); ;
                                if (objNum == 0)
                                {
                                    contactIDKEY = prefix + "CONTACTID";
                                }
                                if (mapResults.ContainsKey(contactIDKEY))
                                {
                                    objNum++;
                                }
                                else
                                {
                                    objNum -= 1;
                                    break;
                                }
                            }
                        }
                        lstContact = new List<ContactInfo>();
                        // Reads indexes 0 through objNum, the first without a suffix and the rest
                        // with _1, _2 and so on.
                        for (int i = 0; i <= objNum; i++)
                        {
                            if (i == 0)
                            {
                                suffix = "";
                            }
                            else
                            {
                                suffix = "_" + i.ToString();
                            }
                            ContactInfo obj = new ContactInfo();
                            // IDs and numeric codes fall back to 0 when they do not parse;
                            // CreateTime is kept as the reply's string.
                            obj.ContactID = StringUtil.StrToLong(mapResults[prefix + "CONTACTID" + suffix], 0);
                            obj.Email = mapResults[prefix + "EMAIL" + suffix];
                            obj.Firstname = mapResults[prefix + "FIRSTNAME" + suffix];
                            obj.Lastname = mapResults[prefix + "LASTNAME" + suffix];
                            obj.Addressline1 = mapResults[prefix + "ADDRESSLINE1" + suffix];
                            obj.Addressline2 = mapResults[prefix + "ADDRESSLINE2" + suffix];
                            obj.City = mapResults[prefix + "CITY" + suffix];
                            obj.StateID = StringUtil.StrToInt(mapResults[prefix + "STATEID" + suffix], 0);
                            obj.Zip = mapResults[prefix + "ZIP" + suffix];
                            obj.CountryID = StringUtil.StrToInt(mapResults[prefix + "COUNTRYID" + suffix], 0);

                            obj.HomePhoneNumber = mapResults[prefix + "HOMEPHONE" + suffix];
                            obj.CellPhoneNumber = mapResults[prefix + "CELLPHONE" + suffix];
                            obj.WorkPhoneNumber = mapResults[prefix + "WORKPHONE" + suffix];

                            obj.CompanyName = mapResults[prefix + "COMPANYNAME" + suffix];
                            obj.CreateTime = mapResults[prefix + "CREATETIME" + suffix];
                            obj.Note = mapResults[prefix + "NOTE" + suffix];

                            obj.PhotoID = StringUtil.StrToLong(mapResults[prefix + "PHOTOID" + suffix], 0);
                            lstContact.Add(obj);
                        }

                        fres.Result = true;
                        fres.ObjValue = lstContact;
                    }
                }
                else
                {
                    fres.Result = false;
                    // A reply without RETURN_STATUS yields the generic API error.
                    fres.Description = DictUtil.GetResource("API.Error");
                }
            }
            else
            {
                fres.Result = false;
                fres.Description = fRet.Description;
            }

            if (ActionCallback != null)
            {
                ActionCallback(fres);
            }
        }
    }
}
