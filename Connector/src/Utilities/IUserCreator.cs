namespace Utilities
{
    /// <summary>
    /// Registers users for CreateUserControl.
    /// </summary>
    public interface IUserCreator
    {
        /// <returns>the new customer id</returns>
        int CreateUser(string userName, string password, string email, string name);
        bool IsUsernameExist(string username);
        bool IsEmailExist(string email);
    }
}
