namespace Utilities
{
    /// <summary>
    /// A file of the FTP storage, with its size in bytes as the list gives it.
    /// </summary>
    public class FileStruct
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
