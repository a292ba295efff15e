/*
 * Uploads one log file over FTP, under a fixed account, to a host read from the registry. SendFile
 * streams the file in 1 KB chunks and reports success as a bool rather than throwing. The class is
 * a lazily created single instance.
 */
using System;
using System.Net;
using System.IO;

namespace Kies.Plugin.CrashBroker
{
    class FTPMgr
    {
        private const int REPEAT_COUNT = 5;

        private static FTPMgr obj = null;
        string FTP_PASSWORD = "<FTP_PASSWORD>";

        private FTPMgr()
        { 
        
        }

        public static FTPMgr GetInstance()
        {
            if (obj == null)
            {
                obj = new FTPMgr();
            }

            return obj;
        }

        internal bool SendFile(FileInfo fInfo)
        {

            string destIP = RegistryMgr.GetFTPAddress();

            // The file keeps its own name under the server's /logs/ folder.
            string destURL = "ftp://" + destIP + @"/logs/" + fInfo.Name;

            FtpWebRequest clsRequest;

            UriBuilder uri = new UriBuilder(destURL);
            uri.Scheme = "ftp";
            clsRequest = (FtpWebRequest)WebRequest.Create(uri.Uri);
            // An empty WebProxy sends the request directly instead of through the system's default
            // proxy.
            clsRequest.Proxy = new WebProxy();

            clsRequest.Credentials = new NetworkCredential(RegistryMgr.GetFTPID(), FTP_PASSWORD);

            // The control connection closes after this one upload, and binary mode sends the bytes
            // unchanged.
            clsRequest.KeepAlive = false;
            clsRequest.Method = WebRequestMethods.Ftp.UploadFile;
            clsRequest.UseBinary = true;
            clsRequest.ContentLength = fInfo.Length;

            int iBufferSize = 1024;
            byte[] bReadBuff = new byte[iBufferSize];
            int iReadCount;
            FileStream fStream = null;
            Stream clsStream = null;

            /* File Upload */

            try
            {
                fStream = fInfo.OpenRead();
                clsStream = clsRequest.GetRequestStream();

                // Each pass copies up to 1024 bytes; the last pass reads 0, writes nothing and
                // ends the loop. Success means every write finished without an exception, and no
                // FTP response is read.
                do
                {
                    iReadCount = fStream.Read(bReadBuff, 0, iBufferSize);
                    clsStream.Write(bReadBuff, 0, iReadCount);
                } while (iReadCount != 0);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return false;
            }
            finally
            {
                if (clsStream != null)
                {
                    clsStream.Close();
                }
                if (fStream != null)
                {
                    fStream.Close();
                }
            }
        }

        /// <summary>
        /// Returns the first host address that is not an IPv6 link-local, multicast or site-local
        /// one, in brackets, or "[]" if none qualifies. For example, a link-local IPv6 address
        /// followed by an IPv4 one yields the IPv4 address in brackets.
        /// </summary>
        private string GetIPString()
        {
            string strIPString = "[";
            IPAddress[] arrIPs = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress ip in arrIPs)
            {
                if (!ip.IsIPv6LinkLocal && !ip.IsIPv6Multicast && !ip.IsIPv6SiteLocal)
                {
                    strIPString += ip.ToString();
                    break;
                }
            }
            strIPString += "]";
            return strIPString;
        }
    }
}
