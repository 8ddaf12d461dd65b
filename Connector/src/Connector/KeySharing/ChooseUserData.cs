namespace Connector.KeySharing
{
    /// <summary>
    /// A user that keys can be shared with: PublicKey is the RSA public key as XML.
    /// </summary>
    public class ChooseUserData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Login { get; set; }
        public string PublicKey { get; set; }
    }
}
