/*
 * Implements IProtectionView and ILogger for the tests. Error texts, visual log lines and messages
 * are kept in lists that tests assert on. Two ManualResetEvents let a test block until the FTP
 * list or a message arrives. Controller and LogBuffer stay null until assigned, which Session
 * does, and they must be set before any member that reads them runs. Most UI hooks do nothing or
 * return fixed answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading;
using ConnectCsharpToMysql;
using Utilities;

namespace Connector.Tests
{
    /// <summary>
    /// Stands in for the WPF MainWindow, which can't run here: records what the controller tells it,
    /// answers yes/no questions with Answer, and logs and makes keys as MainWindow does.
    /// </summary>
    class TestView : IProtectionView, ILogger
    {
        public ProtectionController Controller;
        public LogBuffer LogBuffer;
        /// <summary>
        /// Returned by both ShowYNWarning overloads, and true by default, so every question is
        /// accepted unless a test changes it.
        /// </summary>
        public bool Answer = true;
        /// <summary>
        /// When null, DatePickerTime falls back to the controller's current time.
        /// </summary>
        public DateTime? PickedDate;
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> VisualLog = new List<string>();
        public readonly List<MessageData> Messages = new List<MessageData>();
        /// <summary>
        /// Set once an FTP listing has been filled in, and Session.Login waits up to 30 seconds on
        /// it. As a manual-reset event it stays set for every later wait.
        /// </summary>
        public readonly ManualResetEvent FtpReady = new ManualResetEvent(false);
        public readonly ManualResetEvent MessageShown = new ManualResetEvent(false);

        public DateTime DatePickerTime => PickedDate ?? Controller.CurrentTime;

        public void ShowError(string message) => ShowError(message, "Error");

        public void ShowError(string message, string title)
        {
            // The lock keeps concurrent callers from corrupting the list while they add.
            lock (Errors)
                Errors.Add(message);
        }

        public bool? ShowYNWarning(string message) => Answer;
        public bool? ShowYNWarning(string message, string title) => Answer;

        public void ShowMessage(MessageData message)
        {
            Messages.Add(message);
            MessageShown.Set();
        }

        public void AddToVisualLog(string text, bool prepend)
        {
            lock (VisualLog)
                VisualLog.Add(text);
        }

        /// <summary>
        /// Lists the files through the controller's FTP connection only while logged in, and
        /// returns null otherwise.
        /// </summary>
        public List<FileStruct> UpdateFtpView() => Controller.IsLoggedIn ? Controller.FtpConnection.GetFileList() : null;

        public void UpdateFtpView(List<FileStruct> ftpFiles)
        {
            // The caller's list is filled in place, and only then is FtpReady signalled, so a
            // waiter sees the filled list.
            ftpFiles.AddRange(UpdateFtpView());
            FtpReady.Set();
        }

        public void GenerateSecurityKeys()
        {
            Controller.GeneratePassPhrase();
            // Makes a new 2048-bit pair. The public key is saved as XML without private
            // parameters, and the private key as a CSP blob that includes them.
            var rsa = new RSACryptoServiceProvider(2048);
            Controller.SaveKeys(rsa.ToXmlString(false), rsa.ExportCspBlob(true));
        }

        public void AddLogMessage(string message) => AddLogMessage(message, true);

        public void AddLogMessage(string message, bool isImportant)
        {
            // Messages not marked important are dropped. Important ones get CRLF added and go to
            // VisualLog, and go to LogBuffer only while logged in.
            if (isImportant)
            {
                AddToVisualLog(message + "\r\n", false);
                if (Controller.IsLoggedIn)
                    LogBuffer.AddMessage(message + "\r\n");
            }
        }

        public void Flush()
        {
            // Flushing is skipped when logged off, like adding to LogBuffer above.
            if (Controller.IsLoggedIn)
                LogBuffer.Flush();
        }

        public bool CheckUploadFile(string file) => true;
        public bool CheckNewSharedFiles() => false;
        public void ShowFtpAvailableSpace() { }
        public void UpdateUploadProgress(object sender, ProgressChangedEventArgs e) { }
        public void HideProgressControls() { }
        public void ShowProgressControls() { }
        public void UpdateDownloadProgress(int value, int max) { }
        public void UpdateLocalDatabaseView() { }
        public void UpdateFilesView() { }
        public void SetCurrentDbName(string name) { }
        public int PasswordChangesAsked;
        /// <summary>
        /// Counts each request instead of showing a dialog, so a test can check how many times a
        /// login asked for a new password.
        /// </summary>
        public void ChangePassword() => PasswordChangesAsked++;
        public void PrepareControlsAfterLogin() { }
        public void UpdateTime(DateTime value) { }
        public void NotifySharedFiles(bool show) { }
    }
}
