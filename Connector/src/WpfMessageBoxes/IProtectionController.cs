using Connector.KeySharing;

namespace WpfMessageBoxes
{
    /// <summary>
    /// What the windows ask of the program's controller.
    /// </summary>
    public interface IProtectionController
    {
        /// <summary>
        /// Takes a key shared with the user into the user's databases and fetches its file.
        /// </summary>
        void DownloadSharedWithMe(SharedKeyData keyData);

        /// <summary>
        /// Starts or stops the flashing that tells of keys shared with the user.
        /// </summary>
        void NotifySharedFiles(bool show);
    }
}
