namespace Utilities
{
    /// <summary>
    /// Tells whether a file may be uploaded.
    /// </summary>
    public delegate bool CheckFile(string file);
}
