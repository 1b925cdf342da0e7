/*
 * Keeps one process-wide text log in a user-chosen document tree, shared through static fields.
 * Create must run first: it deletes any earlier log of the same name, opens a write descriptor,
 * wraps it in an output stream and only then creates the mutex. The three writers check that mutex
 * to decide whether to append to the file or fall back to the Android system log, so messages sent
 * before Create succeeds, or after it fails, still appear there. Each writer prefixes its level,
 * ends the line with CRLF and encodes it as ASCII.
 */
using Android.Util;
using System.Threading;
using AndroidX.AppCompat.App;
using System.Diagnostics;
using System.Text;
using System;
using Android.OS;
using Android.Net;
using Java.IO;
using AndroidX.DocumentFile.Provider;

namespace PlantRecorder.Utils
{
    class LogFile
    {
        private static string fileName = "PlantRecorderLog.txt";
        private static ParcelFileDescriptor pfd = null;
        private static FileOutputStream outputStream;
        /// <summary>
        /// Stays null until Create has opened the stream, which makes it the flag the writers check
        /// before touching outputStream.
        /// </summary>
        private static Mutex fileMutex = null;

        /// <summary>
        /// Milliseconds a writer waits for the mutex. If the mutex isn't acquired in time, that
        /// message is written nowhere.
        /// </summary>
        private const int mutexWaitTimeout = 100;

        public static bool Create(Android.Net.Uri directoryUri, AppCompatActivity mainActivity)
        {
            DocumentFile dirDocFile = null;
            try
            {
                dirDocFile = DocumentFile.FromTreeUri(mainActivity.ApplicationContext, directoryUri);
            }
            catch(System.Exception e)
            {
                Log.Error(Constants.PlantRecorder, "Unable to get path for log file." + e.Message);
                return false;
            }
            // When the tree can't be written, this returns false with only a system-log message,
            // leaving the writers on their fallback path.
            if(dirDocFile.CanWrite())
            {
                try
                {
                    // If a log file of the same name exists, delete it. But if it can't be deleted (e.g. under API 24) then make a new file name.
                    DocumentFile prevFile = dirDocFile.FindFile(fileName);
                    if(prevFile != null)
                        prevFile.Delete();
                }
                catch (System.Exception e)
                {
                     Log.Error(Constants.PlantRecorder, "Cannot delete existing log file (" + e.Message + "); a new file name will be chosen.");
                }
                try
                {
                    Android.Net.Uri logUri = dirDocFile.CreateFile("text/plain", fileName).Uri;
                    // A log opened by an earlier Create is closed first
                    outputStream?.Close();
                    pfd?.Close();
                    pfd = mainActivity.ContentResolver.OpenFileDescriptor(logUri, "w");
                    outputStream = new FileOutputStream(pfd.FileDescriptor);
                    // Writes a header line with the current date as dd-MMM-yyyy and the time as
                    // HH:mm, so every log opens with its start time.
                    outputStream.Write(Encoding.ASCII.GetBytes("STARTING ON: " + DateTime.Now.ToString("dd-MMM-yyyy") + ", " + DateTime.Now.ToString("HH:mm") + "\r\n"));
                    fileMutex = new Mutex();
                }
                catch(System.Exception e)
                {
                    Log.Error(Constants.PlantRecorder, "Unable to create log file for writing." + e.Message);
                    fileMutex = null;
                    pfd?.Close();
                    return false;
                }
            }
            else
            {
                Log.Error(Constants.PlantRecorder, "Cannot open log file; directory name invalid.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method at compile time unless LOGERRORS
        /// is defined where the call is made. The other writers depend on LOGWARNINGS and LOGINFO
        /// in the same way.
        /// </summary>
        [Conditional("LOGERRORS")]
        public static void WriteError(string LogMessage)
        {
            string errorLine = "ERROR: " + LogMessage + "\r\n";
            if(fileMutex != null)
            {
                try
                {
                    if(fileMutex.WaitOne(mutexWaitTimeout))
                    {
                        // ASCII encoding turns any non-ASCII character in the message into a
                        // question mark.
                        try
                        {
                            outputStream.Write(Encoding.ASCII.GetBytes(errorLine));
                        }
                        finally
                        {
                            fileMutex.ReleaseMutex();
                        }
                    }
                }
                catch
                {
                    // Any exception while waiting or writing sends the message to the system log
                    // instead.
                    Log.Error(Constants.PlantRecorder, errorLine);
                }
            }
            else
                Log.Error(Constants.PlantRecorder, errorLine);
        }

        [Conditional("LOGWARNINGS")]
        public static void WriteWarning(string LogMessage)
        {
            string warningLine = "WARNING: " + LogMessage + "\r\n";
            if(fileMutex != null)
            {
                try
                {
                    if(fileMutex.WaitOne(mutexWaitTimeout))
                    {
                        try
                        {
                            outputStream.Write(Encoding.ASCII.GetBytes(warningLine));
                        }
                        finally
                        {
                            fileMutex.ReleaseMutex();
                        }
                    }
                }
                catch
                {
                    Log.Warn(Constants.PlantRecorder, warningLine);
                }
            }
            else
                Log.Warn(Constants.PlantRecorder, warningLine);
        }

        [Conditional("LOGINFO")]
        public static void WriteInfo(string LogMessage)
        {
            string infoLine = "INFO: " + LogMessage + "\r\n";
            if(fileMutex != null)
            {
                try
                {
                    if(fileMutex.WaitOne(mutexWaitTimeout))
                    {
                        try
                        {
                            outputStream.Write(Encoding.ASCII.GetBytes(infoLine));
                        }
                        finally
                        {
                            fileMutex.ReleaseMutex();
                        }
                    }
                }
                catch
                {
                    // Unlike the other writers, this fallback logs the message without its INFO
                    // prefix and line ending.
                    Log.Info(Constants.PlantRecorder, LogMessage);
                }
            }
            else
                Log.Info(Constants.PlantRecorder, LogMessage);
        }
    }
}
