namespace ConnectCsharpToMysql
{
    /// <summary>
    /// A message from the operator. LinkId is the message's link to the user, which is marked read.
    /// </summary>
    public class MessageData
    {
        public int LinkId { get; set; }
        public int MessageId { get; set; }
        public string Message { get; set; }
    }
}
