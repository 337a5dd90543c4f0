/*
 * Holds a process-wide autorun flag and keeps a second copy of the program from running.
 * SingletonController builds a mutex name from the executing assembly's code base. The process
 * that acquires the mutex binds a TCP socket to a port the system picks and stores that port
 * number under TcpChannelPort in the shared config; later processes get false. Handlers added
 * through IamFirst are called by Receive, and CleanUp closes the mutex only if this process took
 * it.
 */
using System;
using System.Linq;
using TALRORO.Common.Util;

using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace TALRORO.DriveMapping.Code
{
    public class SetAutorunWhenReboot
    {
        private static bool isAutoRunWhenReboot = false;
        public static bool IsAutoRunWhenReboot
        {
            get { return SetAutorunWhenReboot.isAutoRunWhenReboot; }
            set { SetAutorunWhenReboot.isAutoRunWhenReboot = value; }
        }
    }

    [Serializable]
    class SingletonController : MarshalByRefObject
    {
        static Mutex m_Mutex = null;
        static ReceiveDelegate m_Receive = null;
        public static ReceiveDelegate Receiver
        {
            get { return m_Receive; }
            set { m_Receive = value; }
        }
        public static bool IamFirst(ReceiveDelegate receive)
        {
            if (IamFirst())
            {
                SingletonController.Receiver += receive;
                return true;
            }
            return false;
        }
        public static bool IamFirst()
        {
            // Backslashes are replaced because Windows reads a backslash in a mutex name as a
            // namespace separator, as in Global\ or Local\.
            string strID = System.Reflection.Assembly.GetExecutingAssembly().GetName(false).CodeBase;
            strID = strID.Replace("\\", "_");
            m_Mutex = new Mutex(false, strID);
            // Waits up to 100 ms; false means another process already holds the mutex.
            if (m_Mutex.WaitOne(100, true) == true)
            {
                CreateInstanceChannel();
                return true;
            }
            // Clearing the field on failure makes CleanUp a no-op in processes that did not get
            // the mutex.
            m_Mutex.Close();
            m_Mutex = null;
            return false;
        }

        public delegate void ReceiveDelegate(string[] args);

        private static void CreateInstanceChannel()
        {
            
            int port = -1;
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Port 0 lets the system choose a free port. The socket is disposed when the using
                // block ends, so only the number is kept.
                IPEndPoint iep = new IPEndPoint(IPAddress.Any, 0);
                socket.Bind(iep);
                IPEndPoint iepsrv = (IPEndPoint)socket.LocalEndPoint;
                port = iepsrv.Port;

                WebDAVConfigHelper.Singleleton.SetValue("TcpChannelPort", port.ToString());
            }
        }

        public static void Send(string[] msg)
        {
        }

        public void Receive(string[] msg)
        {
            if (m_Receive != null)
            {
                m_Receive(msg);
            }
        }

        public static void CleanUp()
        {
            if (m_Mutex != null)
            {
                m_Mutex.Close();
            }
        }
    }
}
