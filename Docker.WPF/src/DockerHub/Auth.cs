using Docker.Core;

namespace Docker.WPF.DockerHub
{
    /// <summary>
    /// A credential tied to a server; a sentinel user and password mark a signed-out state instead
    /// of a null.
    /// </summary>
    public class Auth : Credential
    {
        public string Server { get; }

        public Auth(string user, string password, string server)
            : base(user, password)
        {
            Server = server;
        }

        /// <summary>
        /// Create an instance of Auth used everytime the user is logged out from a specific server
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public static Auth LoggedOutFromServer(string server)
        {
            return new Auth(_loggedOutString, _loggedOutString, server);
        }

        /// <summary>
        /// Signed-out is detected only by the sentinel user name, so a real user with that exact
        /// name would read as signed out.
        /// </summary>
        public bool IsLoggedOut => User == _loggedOutString;

        public override string ToString()
        {
            // Masks the password so the value can be logged.
            return User + ":**********" + " - server:" + Server;
        }

        private static string _loggedOutString = "---Logged Out---";
    }
}
