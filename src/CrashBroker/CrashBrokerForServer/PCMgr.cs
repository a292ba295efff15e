/*
 * Runs crash-log uploads on a background thread and reports progress to registered observers. One
 * path sends the top-level files of the local log folder over FTP. The other sends a given list of
 * paths over HTTP with retries. In both paths each uploaded file moves into a dated backup
 * subfolder, and observers get a percentage after every file and a finish notice at the end. A
 * shared send flag is set before the thread starts, cleared to stop, and checked before each file.
 */
using System.Collections;
using System.IO;
using System.Threading;
using System;
using Kies.Common.Util;
using Microsoft.Win32;
using System.IO.Compression;

namespace Kies.Plugin.CrashBroker
{
    class PCMgr : IObservable
    {

        #region attribute
        private const int SEND_PC_TO_SERVER_REPEAT_COUNT = 5;

        private static PCMgr obj = null;

        const string DOWNLOAD_INFO_EXTENSION = ".download_info";
        /// <summary>
        /// Top-level files here are the pending logs. Sent files move into a dated subfolder below
        /// it, so GetFiles does not list them again.
        /// </summary>
        public string PATH_PC = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Samsung\Kies\CrashBrokerLogs";

        string _region = string.Empty;
        /// <summary>
        /// Read once from the registry and cached. When the stored value is empty, the machine's
        /// two-letter region is written and read back. An empty result is not cached and is looked
        /// up again on the next call.
        /// </summary>
        public string Region
        {
            get
            {
                if (string.IsNullOrEmpty(_region))
                {
                    string region = RegistryManager.GetValue(string.Empty, "Region", string.Empty);

                    if (string.IsNullOrEmpty(region))
                    {
                        RegistryManager.SetValue<string>(string.Empty, "Region", RegistryManager.GetRegionTwoLetter(), RegistryValueKind.String);
                        region = RegistryManager.GetValue(string.Empty, "Region", RegistryManager.GetRegionTwoLetter());
                    }

                    _region = region;
                }
                return _region;
            }
        }

        #region observer
        /// <summary>
        /// Holds IObserver entries. Notifications are made from the worker thread, so observer
        /// callbacks run off the caller's thread.
        /// </summary>
        ArrayList observers;

        int NumberOfTotalLogs;

        /// <summary>
        /// True while a send may continue. The start methods set it; setFlag(false) and
        /// stopTransmitLogFileThread clear it.
        /// </summary>
        bool SendFlag;
        Thread TransmitLogFileThread;
        #endregion
        #endregion

        #region function

        private PCMgr()
        {
            observers = new ArrayList();
            // GetFiles throws if the log folder does not exist, so in that case the first
            // GetInstance call fails.
            NumberOfTotalLogs = CountLogFile();
            SendFlag = false;
        }

        public static PCMgr GetInstance()
        {
            if (obj == null)
            {
                obj = new PCMgr();
            }

            return obj;
        }

        internal void makeTransmitLogFileThread()
        {
            TransmitLogFileThread = new Thread(new ThreadStart(SendPCLogFiles));
            TransmitLogFileThread.IsBackground = true;
        }

        #region search PC Log
        public int CountLogFile()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(PATH_PC);
            FileInfo[] fileInfo = dirInfo.GetFiles();

            return fileInfo.Length;
        }
        #endregion
        #region send log to server
        /// <summary>
        /// Thread entry for list uploads. It skips sending when the argument is not a
        /// TransferCCRFileInfo or has no files, but still notifies finish.
        /// </summary>
        public void SendLogToServer(object obj)
        {
            TransferCCRFileInfo acrashLog = obj as TransferCCRFileInfo;
            if (acrashLog != null && acrashLog.logFiles.Count > 0)
                SendLogFiles(acrashLog);
            notifyObserversOfFinish();
        }

        private void SendPCLogFiles()
        {
            try
            {
                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendPCLog(+)");
                FileInfo[] fileInfo = new DirectoryInfo(PATH_PC).GetFiles();
                NumberOfTotalLogs = fileInfo.Length;
                // Stops before the next file once SendFlag is cleared; the file being sent is
                // finished first.
                for (int index = 0; index < fileInfo.Length && SendFlag; index++)
                {
                    // Only a successful upload moves the file. A failed file stays for a later run
                    // but still counts toward progress.
                    if (FTPMgr.GetInstance().SendFile(fileInfo[index]))
                    {
                        string newFilePath = Path.Combine(RegistryMgr.GetPathPCBackup(), fileInfo[index].Name);
                        if (File.Exists(newFilePath))
                            File.Delete(newFilePath);

                        File.Move(fileInfo[index].FullName, newFilePath);
                    }
                    // Progress is the integer percent of files handled: with 3 files it reports
                    // 33, 66 and 100.
                    notifyObservers((index + 1) * 100 / NumberOfTotalLogs, fileInfo[index].FullName);
                }
                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendPCLog(-)");
            }
            catch (Exception e)
            {
                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendPCLog error : " + e.Message);
            }
            // Reached after both normal completion and a caught error, so observers get a finish
            // notice in both cases.
            notifyObserversOfFinish();
        }

        private bool SendLogFiles(TransferCCRFileInfo logFiles)
        {
            bool bRet = true;
            try
            {
                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendLog(+)");
                int sentCount = 0;
                foreach (var logfile in logFiles.logFiles)
                {
                    bool uploadRet = true;
                    if (!SendFlag)
                        return true;

                    // Up to five tries per file, with a 100 ms pause after each failure, including
                    // the last one.
                    for (int repeatCount = 0; repeatCount < SEND_PC_TO_SERVER_REPEAT_COUNT; repeatCount++)
                    {
                        THNRLogger.OutputDebugString(string.Format("[cbr]<PCMgr> start send logFile({0} : try {1} times)", logfile, repeatCount));
                        uploadRet = FileUploadManager.GetInstance().uploadLogFile(logfile, logFiles.IMEI, Region, logFiles.modelName);
                        if (uploadRet == true)
                            break;
                        Thread.Sleep(100);
                    }
                    if (uploadRet == false)
                    {
                        bRet = false;
                    }
                    else
                    {
                        try
                        {
                            // Moves the uploaded file into today's backup folder and replaces a
                            // file of the same name there. A failed move marks the result false,
                            // but the loop goes on.
                            string newFilePath = Path.Combine(RegistryMgr.GetPathPCBackup(), Path.GetFileName(logfile));
                            if (File.Exists(newFilePath))
                                File.Delete(newFilePath);

                            File.Move(logfile, newFilePath);
                        }
                        catch (Exception e)
                        {
                            THNRLogger.OutputDebugString(string.Format("[cbr]<PCMgr> backup transfered file error : {0}", e.Message));
                            bRet = false;
                        }
                    }
                    // With 4 files the reports are 25, 50, 75 and 100, whether each file succeeded
                    // or not.
                    notifyObservers(++sentCount * 100 / logFiles.logFiles.Count, logfile);
                }

                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendLog(-)");
                return bRet;
            }
            catch (Exception e)
            {
                THNRLogger.OutputDebugString("[cbr]<PCMgr> start SendLog error : " + e.Message);
            }
            return false;
        }

        #region observer related
        public void registerObserver(IObserver o)
        {
            observers.Add(o);
        }

        public void removeObserver(IObserver o)
        {
            observers.Remove(o);
        }

        public void notifyObservers(int PercentOfSend, string LogPath)
        {
            foreach (IObserver observer in observers)
            {
                observer.update(PercentOfSend, LogPath);
            }
        }

        public void notifyObserversOfFinish()
        {
            foreach (IObserver observer in observers)
            {
                observer.updateObserversOfFinish();
            }
        }
        #endregion

        public void setFlag(bool flag)
        {
            SendFlag = flag;
        }

        /// <summary>
        /// Aborts the worker outright instead of waiting for the current file, then clears the
        /// flag.
        /// </summary>
        public void stopTransmitLogFileThread()
        {
            if (TransmitLogFileThread == null)
                return;
            TransmitLogFileThread.Abort();
            TransmitLogFileThread = null;
            setFlag(false);
        }

        /// <summary>
        /// The flag must be set before Start, or the worker's loop would exit at once. Each call
        /// makes a new thread.
        /// </summary>
        public void startTransmitLogFileThread()
        {
            setFlag(true);
            makeTransmitLogFileThread();
            TransmitLogFileThread.Start();
        }

        public void startTransmitLogFileThread(TransferCCRFileInfo logFiles)
        {
            setFlag(true);
            TransmitLogFileThread = new Thread(new ParameterizedThreadStart(SendLogToServer));
            TransmitLogFileThread.IsBackground = true;
            TransmitLogFileThread.Start(logFiles);
        }
        #endregion
        #endregion
    }

}
