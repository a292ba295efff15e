/*
 * Posts one crash log file to a fixed crash-report endpoint as a multipart/form-data HTTP request,
 * together with device ID, region and model fields. uploadLogFile builds the fields and calls
 * SendToCCRServer. SendToCCRServer assembles the whole body in memory, sends it with a known
 * Content-Length and returns the trimmed response text. uploadLogFile then maps a null result to
 * false. The class is a lazily created single instance that holds no state of its own.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using Kies.Common.Util;

namespace Kies.Plugin.CrashBroker
{
    class FileUploadManager
    {
        private static FileUploadManager obj = null;

        private FileUploadManager()
        { 
        
        }

        public static FileUploadManager GetInstance()
        {
            if (obj == null)
            {
                obj = new FileUploadManager();
            }

            return obj;
        }

        /// <summary>
        /// Returns true for any non-null response, even an empty body. It returns false only when
        /// SendToCCRServer caught an exception or got no response. The literal "exceptionMessage"
        /// is sent as the value of the exceptionMessage field.
        /// </summary>
        public bool uploadLogFile(string filePath, string IMEI, string regionCode, string modelName)
        {
            string crashSynServerAddr = @"http://crashreports.example/crashLog/upload/crashdata/";
            string responseString;
            NameValueCollection nvc = GetReportingParam(IMEI, regionCode, modelName);
            responseString = SendToCCRServer(crashSynServerAddr, nvc, filePath, "exceptionMessage");

            if (responseString == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Builds four fields in this order: deviceID, regionCode, modelName, and a user_feedback
        /// field whose value is its own name. Empty strings are sent as empty values.
        /// </summary>
        private NameValueCollection GetReportingParam(string IMEI, string regionCode, string modelName)
        {
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("deviceID", IMEI);
            nvc.Add("regionCode", regionCode);
            nvc.Add("modelName", modelName);
            nvc.Add("user_feedback", "user_feedback");
            return nvc;
        }

        private string SendToCCRServer(string url, NameValueCollection requestParams, string exceptionFileName, string exceptionMessage)
        {
            try
            {
                THNRLogger.OutputDebugString("[cbr]<FUM> SendToCCRServer(+)");
                // The boundary is a run of dashes followed by the current tick count in hex, so it
                // differs from call to call.
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = true;
                httpWebRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;

                Stream memStream = new System.IO.MemoryStream();
                byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                // Each field part begins with CRLF, two dashes and the boundary, so no separate
                // boundary write is needed between fields.
                string formdataTemplate = "\r\n--" + boundary +
                            "\r\nContent-Disposition: form-data; name=\"{0}\";" +
                            "\r\n\r\n{1}";

                foreach (string key in requestParams.Keys)
                {
                    string formitem = string.Format(formdataTemplate, key, requestParams[key]);
                    byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                    memStream.Write(formitembytes, 0, formitembytes.Length);
                }
                // This boundary line opens the file part, and the file part's header follows
                // directly.
                memStream.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate =
                        "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n\r\n";

                // The file part is named upload_crash[] and carries only the file name, not its
                // folder.
                string header = string.Format(headerTemplate, "upload_crash[]", Path.GetFileName(exceptionFileName));
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                memStream.Write(headerbytes, 0, headerbytes.Length);

                // A missing or locked file throws here and ends in the catch, which gives null.
                FileStream fileStream = new FileStream(exceptionFileName, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    memStream.Write(buffer, 0, bytesRead);
                }
                fileStream.Close();

                byte[] exceptionMessageBuffer = System.Text.Encoding.UTF8.GetBytes(string.Format(formdataTemplate, "exceptionMessage", exceptionMessage));
                memStream.Write(exceptionMessageBuffer, 0, exceptionMessageBuffer.Length);

                memStream.Write(boundarybytes, 0, boundarybytes.Length);

                // ContentLength must be set before GetRequestStream, so the whole body is buffered
                // first to know its exact size. For example, a 10 KB file gives a body of 10 KB
                // plus the boundaries and field headers.
                httpWebRequest.ContentLength = memStream.Length;

                Stream requestStream = httpWebRequest.GetRequestStream();

                memStream.Position = 0;
                byte[] tempBuffer = new byte[memStream.Length];
                memStream.Read(tempBuffer, 0, tempBuffer.Length);
                memStream.Close();
                requestStream.Write(tempBuffer, 0, tempBuffer.Length);
                requestStream.Close();

                // GetResponse throws a WebException for HTTP error statuses, so those also end in
                // the catch and return null.
                WebResponse webResponse = httpWebRequest.GetResponse();

                if (webResponse == null)
                {
                    return null;
                }

                StreamReader stmReader = new StreamReader(webResponse.GetResponseStream());
                String responseString = String.Empty;

                if (stmReader != null)
                {
                    responseString = stmReader.ReadToEnd().Trim();
                    stmReader.Close();
                    stmReader = null;
                    THNRLogger.OutputDebugString("[cbr]<FUM> SendToCCRServer response is " + responseString);

                }
                THNRLogger.OutputDebugString("[cbr]<FUM> SendToCCRServer(-)");
                return responseString;
            }
            catch (Exception ex)
            {
                THNRLogger.OutputDebugString("[cbr]<FUM> SendToCCRServer error : " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends the file with empty device ID, region and model fields.
        /// </summary>
        public bool uploadLogFile(string fileName)
        {
            return uploadLogFile(fileName, string.Empty, string.Empty, string.Empty);
        }
    }
}
