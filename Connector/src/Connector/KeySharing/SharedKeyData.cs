namespace Connector.KeySharing
{
    /// <summary>
    /// A share made for the user: Pass is the file's key encrypted with the user's public key,
    /// KeyId the owner's key id, FtpFileName the file in the owner's FTP folder.
    /// </summary>
    public class SharedKeyData
    {
        public int SharedRecordId { get; set; }
        public int OwnerId { get; set; }
        public string OwnerName { get; set; }
        public string OwnerLogin { get; set; }
        public int NewOwnerId { get; set; }
        public string Pass { get; set; }
        public int KeyId { get; set; }
        public string Path { get; set; }
        public string Crc { get; set; }
        public string FtpFileName { get; set; }
    }
}
