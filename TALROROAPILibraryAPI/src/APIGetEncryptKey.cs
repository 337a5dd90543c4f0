/*
 * Fetches a private and public key pair for the current session and returns them as an
 * EncryptKeysInfo. EndRequestToServer leaves all status and callback handling to the base class's
 * endRequestToServer. GetValueFromServer reads only the two key fields from mapResults.
 */
using TALRORO.Common;
using TALRORO.WindowsPhoneDataEntities.MOD; 

namespace TALRORO.APILibrary.API
{
    public class APIGetEncryptKey: APIBase<EncryptKeysInfo>
    {
        public override void SendRequestToServer()
        {
            string surl = GetBaseUrlWithSessionID(APIURLsPool.API_GetPrivateKey);

            BeginSendRequest(surl, "");
        }
        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            // Unlike the sibling APIs, this override does no status mapping of its own.
            endRequestToServer(fRet);

        } 

        protected override void GetValueFromServer(FuncResult<EncryptKeysInfo> fres)
        {
            base.GetValueFromServer(fres);
            string privateKey = string.Empty;
            string publicKey = string.Empty;
            // Neither key lookup throws when a key is absent, so a partial response still produces
            // an EncryptKeysInfo.
            this.mapResults.TryGetValue("RETURN_PRIVATEKEY",out privateKey);
            this.mapResults.TryGetValue("RETURN_PUUBLICKEY", out publicKey);
            var encryptkey = new EncryptKeysInfo
            {
                PrivateKey = privateKey,
                PublicKey = publicKey
            };
            fres.ObjValue = encryptkey;
        }


    }

}
