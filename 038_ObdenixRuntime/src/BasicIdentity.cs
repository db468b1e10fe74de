/*
 * Identity whose authentication type is fixed to "Basic" and which also carries the password given
 * with the user name.
 */
using System.Security.Principal;

namespace Obdenix.Runtime;

internal class BasicIdentity : GenericIdentity
{
    public virtual string Password { get; set; }

    public BasicIdentity(string username, string password)
        : base(username, "Basic")
    {
        Password = password;
    }
}
