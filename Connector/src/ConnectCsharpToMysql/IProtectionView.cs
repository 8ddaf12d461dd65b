using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Utilities;

namespace ConnectCsharpToMysql
{
    /// <summary>
    /// Contract the main window implements; the members update controls, so call them on the thread
    /// that owns those controls.
    /// </summary>
    interface IProtectionView
    {
        DateTime DatePickerTime { get; }
        /// <summary>
        /// Notified when ftp is connected and available space was got.
        /// </summary>
        void ShowFtpAvailableSpace();
        /// <summary>
        /// Notifies if value of progress is changed.
        /// </summary>
        void UpdateUploadProgress(object sender, ProgressChangedEventArgs e);
        /// <summary>
        /// Hides progress bar and label.
        /// </summary>
        void HideProgressControls();
        #region Ftp downloading
        /// <summary>
        /// Shows progress bar and label.
        /// </summary>
        void ShowProgressControls();
        /// <summary>
        /// Displays progress during file downloading.
        /// </summary>
        void UpdateDownloadProgress(int value, int max);
        #endregion
        #region Ftp uploading
        /// <summary>
        /// Performs additional check of inner database before uploading.
        /// Checks security level of file.
        /// </summary>
        bool CheckUploadFile(string file);
        #endregion
        /// <summary>
        /// Updates view after all task from ftp operations was done.
        /// </summary>
        List<FileStruct> UpdateFtpView();
        /// <summary>
        /// Updates local ObriDors database view after filtering.
        /// </summary>
        void UpdateLocalDatabaseView();
        /// <summary>
        /// Updates background context menu - New folder, Open folder.
        /// </summary>
        void UpdateFilesView();

        void ShowError(string message);
        void ShowError(string message, string title);
        /// <summary>
        /// Returns a nullable bool, so callers must handle null as well as yes and no.
        /// </summary>
        bool? ShowYNWarning(string message);
        bool? ShowYNWarning(string message, string title);
        void ShowMessage(MessageData message);

        void SetCurrentDbName(string name);
        void AddToVisualLog(string text, bool prepend);
        void ChangePassword();
        void PrepareControlsAfterLogin();
        bool CheckNewSharedFiles();
        void GenerateSecurityKeys();
        void UpdateTime(DateTime value);
        void NotifySharedFiles(bool show);
        /// <summary>
        /// This overload is given the list, while the parameterless one returns it.
        /// </summary>
        void UpdateFtpView(List<FileStruct> ftpFiles);
    }
}
