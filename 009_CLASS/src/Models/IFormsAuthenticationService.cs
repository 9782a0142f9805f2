/*
 * Abstracts signing a user in with a forms cookie and signing out.
 */
using System.Web;
using System.Web.Security;

namespace CLASS.Models
{
    public interface IFormsAuthenticationService
    {
        void SignIn(string userName, bool createPersistentCookie);
        void SignOut();
    }
}
