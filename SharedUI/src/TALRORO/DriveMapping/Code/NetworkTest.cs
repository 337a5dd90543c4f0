/*
 * Reports whether the configured host answers through CheckRemoteServer.IfWorkwithCache, and any
 * exception counts as not connected.
 */
using TALRORO.Common;
using TALRORO.Common.Util;
using System;

namespace TALRORO.DriveMapping.Code
{
    public class NetworkTest
    {

        /// <summary>
        /// predict the network is connected
        /// </summary>
        public static bool TestNetworkConnected()
        {
            try
            {
                // The host is read from WellaNoSystem.Instance on each call.
                var host = WellaNoSystem.Instance.Host;
                bool isConnected = CheckRemoteServer.IfWorkwithCache(host);

                return isConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
