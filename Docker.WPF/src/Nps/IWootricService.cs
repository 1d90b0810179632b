/*
 * Calls to the Wootric survey service: create a user from email, source and channel, which returns
 * an int id; query its status; and post a scored response with a message, or a dismissal.
 */
using Docker.Core.di;

namespace Docker.WPF.Nps
{
    [ImplementedBy(typeof(WootricService))]
    public interface IWootricService
    {
        int CreateUser(string email, string source, string channel);
        WootricUserStatus GetWootricUserStatus(int userId);
        void PostResponse(int userId, int score, string message);
        void PostDismiss(int userId);
    }
}
