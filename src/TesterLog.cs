/*
 * Keeps the program's log: numbered Error, Info and Warning entries, a session header and
 * exception reports, all written through LogHelper.Log, which the static constructor points at one
 * file before any member is used. HandleException is the entry for errors caught elsewhere, such
 * as unhandled UI-thread exceptions passed on by App; it logs them and shows a toast. Each writer
 * ends in WriteToLog, and the writers catch failures of the write itself, so a broken log file
 * does not reach the caller.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;
using ValleVex.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace ValleVex
{

    static class TesterLog
    {

        #region Properties


        /// <summary>
        /// One counter shared by the Error, Info and Warning writers, so numbers rise across all
        /// three: an error and then an info entry give Error(0) and then Info(1).
        /// </summary>
        private static int _eventCounter = 0;
        /// <summary>
        /// Line of dashes set in the static constructor; it frames the session header and closes
        /// each failed-test block that MainViewModel writes.
        /// </summary>
        public static string SessionSeparator;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="TesterLog" /> class.
        /// </summary>
        static TesterLog()
        {

            SessionSeparator = "----------------------------------------------------------";

            // The static constructor runs before any member is used, so every entry goes to
            // ValleVex.txt under the roaming AppData folder Vallevel\ValleVex.
            LogHelper.Log.Setup(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Vallevel\ValleVex"), "ValleVex.txt");
        }
        #endregion

        public static void WriteSessionHeader()
        {
            Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;


            // Writes a blank line, the separator, the start-up line with the assembly version and
            // the separator again, so each run stands out in the shared file.
            WriteToLog($"{Environment.NewLine}{SessionSeparator}{Environment.NewLine}ValleVex v {assemblyVersion} Starting up...{Environment.NewLine}{SessionSeparator}");


        }

        public static string LogFilePath {
            get { return (LogHelper.Log.LogFilePath); }
        }

        #region Handle Exception
        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="exception">The exception.</param>
        public static void HandleException(object sender, Exception exception)
        {
            try
            {
                // CheckBeginInvokeOnUI runs the body at once when already on the UI thread and
                // queues it there from any other thread, so the toast and Shutdown run on the
                // dispatcher; it relies on DispatcherHelper.Initialize, which App's constructor
                // calls.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Only a SecurityException with this exact message ends the program: the
                    // principal's name and type are logged first, then Shutdown is called and no
                    // toast is shown.
                    if (exception is SecurityException && "Request for principal permission failed." == exception.Message)
                    {
                        WriteErrorToEventLog("Principal: " + Thread.CurrentPrincipal.Identity.Name);
                        WriteErrorToEventLog("Principal Type: " + Thread.CurrentPrincipal.GetType().Name);
                        WriteErrorToEventLog("Failed Permission Check. Exiting Application.");
                        Application.Current.Shutdown();
                        return;
                    }
                    // Every other exception is logged in full and its message shown as an error
                    // toast.
                    WriteExceptionToEventLog(exception);
                    ToastHelper.ShowError(exception.Message);
                });
            }
            catch
            {
                // just in case the window is closing, or whatever
            }

        }

        /// <summary>
        /// Writes the exception to event log.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="header">The header.</param>
        public static void WriteExceptionToEventLog(Exception exception, string header = null)
        {
            // Builds one entry: the optional header, then the ToString of the exception and of its
            // first two inner exceptions, each on its own line; the whole text goes out as a
            // single Error entry and takes one counter number.
            StringBuilder builder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(header))
            {
                builder.AppendLine(header);
            }

            builder.AppendLine(exception.ToString());
            if (null != exception.InnerException)
            {
                builder.AppendLine(exception.InnerException.ToString());
                if (null != exception.InnerException.InnerException)
                {
                    builder.AppendLine(exception.InnerException.InnerException.ToString());
                }
            }

            WriteErrorToEventLog(builder.ToString());
        }

        public static void WriteErrorToEventLog(string eventLogMessage)
        {
            try
            {
                WriteToLog(string.Format("Error({0}): {1}", _eventCounter++, eventLogMessage));
            }
            catch (Exception)
            { }

        }

        #endregion

        public static void WriteMethod([CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {

            string fileName = System.IO.Path.GetFileName(sourceFilePath);


            WriteInfoToEventLog(string.Format("[{0}][{1}()][Line {2}]", fileName, memberName, sourceLineNumber));

        }

        [System.ComponentModel.Localizable(false)]
        public static void WriteInfoToEventLog(string eventLogMessage)
        {
            WriteInfoToEventLog(eventLogMessage, 1);
        }

        public static void WriteInfoToEventLog(string eventLogMessage, int loggingLevel)
        {
            // In the designer no Info entries are written; Error and Warning entries have no such
            // check.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                return;
            }

            try
            {

                WriteToLog(string.Format("Info({0}): {1}", _eventCounter++, eventLogMessage));
            }
            catch
            { }
        }

        public static void WriteWarningToEventLog(string eventLogMessage)
        {
            try
            {
                WriteToLog(string.Format("Warning({0}): {1}", _eventCounter++, eventLogMessage));
            }
            catch
            { }

        }

        /// <summary>
        /// Common end of every writer; an exception from LogHelper.Log is dropped here so logging
        /// cannot break the caller's flow.
        /// </summary>
        public static void WriteToLog(string message)
        {
            try
            {
                LogHelper.Log.WriteLog(message);
            }
            catch
            { }
        }
    }
}
