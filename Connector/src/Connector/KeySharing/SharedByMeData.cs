namespace Connector.KeySharing
{
    /// <summary>
    /// A share that the user made: Name is the recipient's name, Path the shared file.
    /// </summary>
    public class SharedByMeData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int OwnerId { get; set; }
        public string Path { get; set; }
    }
}
