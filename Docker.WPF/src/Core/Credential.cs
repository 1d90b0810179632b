/*
 * An immutable user-and-password pair that is compared by value.
 */
namespace Docker.Core
{
    public class Credential
    {
        public string User { get; }
        public string Password { get; }

        public Credential(string user, string password)
        {
            User = user;
            Password = password;
        }

        public override bool Equals(object obj)
        {
            // The GetType check keeps a subclass instance from equaling a base instance with the
            // same values.
            return obj is Credential other && other.GetType() == GetType() && other.User == User && other.Password == Password;
        }

        public override int GetHashCode()
        {
            // A null part hashes as 0; multiplying by the prime 397 before the XOR means swapping
            // user and password usually changes the hash.
            return ((User?.GetHashCode() ?? 0) * 397) ^ (Password?.GetHashCode() ?? 0);
        }
    }
}
