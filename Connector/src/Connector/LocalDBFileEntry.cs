using System;

namespace Connector
{
    /// <summary>
    /// A row of the local database's customer table: Key is the key's id on the key server, Pass
    /// the local key part.
    /// </summary>
    public class LocalDBFileEntry
    {
        public string Id { get; set; }
        public string Pass { get; set; }
        public string Key { get; set; }
        public string Path { get; set; }
        public string Crc { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
