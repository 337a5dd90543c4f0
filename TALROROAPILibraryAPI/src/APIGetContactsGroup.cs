/*
 * Loads the user's contact groups and returns each group's ID and name. The request carries only
 * the session URL. EndRequestToServer checks the status and the empty-reply case, takes the record
 * count from RETURN_OBJNAME_NUM or by probing, then reads indexes 0 through that count before
 * calling ActionCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;
using TALRORO.APILibrary.MOD;

namespace TALRORO.APILibrary.API
{
    class APIGetContactsGroup : APIBase<List<ContactGroupInfo>>
    {
        public override void SendRequestToServer()
        {
            string Urlparam = GetUrlWithSessionID(APIURLsPool.API_GetContactsGroupURL);

            BeginSendRequest(Urlparam);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            FuncResult<List<ContactGroupInfo>> fres = new FuncResult<List<ContactGroupInfo>>();
            List<ContactGroupInfo> lstGroup = null;
            if (fRet.Result)
            {
                string status = "";
                if ( mapResults.TryGetValue("RETURN_STATUS",out status))
                {
                    fres.status = Int32.Parse(status);
                    fRet.status = Int32.Parse(status);
                    if (status != "0")
                    {
                        // Any non-zero code is reported on fRet as not logged on, and fres carries
                        // no list.
                        fRet.Result = false;
                        fRet.Description = DictUtil.GetResource("API.NotLogOn");
                    }
                    else if (mapResults.Count <= 3) //返回无数据
                    {
                        // Three or fewer keys give a null list rather than an empty one.
                        fres.Result = true;
                        fres.ObjValue = null;
                    }
                    else
                    {
                        int objNum = 0;
                        string objNumKey = "RETURN_OBJNAME_NUM";
                        string suffix = "";
                        string prefix = "RETURN_";
                        if (mapResults.ContainsKey(objNumKey))
                        {
                            objNum = StringUtil.StrToInt(mapResults[objNumKey], 0);
                        }
                        else
                        {
                            // Without RETURN_OBJNAME_NUM, probing walks RETURN_CONTACTGROUPID,
                            // RETURN_CONTACTGROUPID_1 and onward, and objNum drops by one on the
                            // first miss. With three groups it goes 0, 1, 2, 3 and settles at 2. A
                            // reply with no RETURN_CONTACTGROUPID leaves -1 and an empty list.
                            for (int j = 0; j < mapResults.Count; j++)
                            {
                                string groupIDKEY = prefix + "CONTACTGROUPID_" + objNum.ToString(); ;
                                if (objNum == 0)
                                {
                                    groupIDKEY = prefix + "CONTACTGROUPID";
                                }
                                if (mapResults.ContainsKey(groupIDKEY))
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
                        lstGroup = new List<ContactGroupInfo>();
                        // The first record has no suffix and later ones use _1, _2 and so on, so
                        // objNum 2 reads three groups.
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
                            ContactGroupInfo obj = new ContactGroupInfo();
                            // A group ID that does not parse becomes 0; the name is copied as
                            // returned.
                            obj.GroupID = StringUtil.StrToLong(mapResults[prefix + "CONTACTGROUPID" + suffix], 0);
                            obj.GroupName = mapResults[prefix + "CONTACTGROUPNAME" + suffix];
                            lstGroup.Add(obj);
                        }

                        fres.Result = true;
                        fres.ObjValue = lstGroup;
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
                // On transport failure its description is passed through.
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
