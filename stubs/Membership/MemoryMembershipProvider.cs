// Stand-in for ASP.NET membership storage (the site's template kept its users in a SQL database that is not had
// here): a MembershipProvider that keeps the users of the running site in memory, passwords as salted hashes.
// Only the members that the CLASS web site (009) calls do work; the other abstract members are not supported.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace Stubs.Membership
{
    public class MemoryMembershipProvider : MembershipProvider
    {
        class User
        {
            public string Email;
            public string Salt;
            public string Hash;
            public DateTime Created;
        }

        readonly Dictionary<string, User> m_Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Defaults to 6 characters, whereas SqlMembershipProvider defaults to 7 and also requires
        /// one non-alphanumeric character, which this class never checks.
        /// </summary>
        int m_MinPassword = 6;

        public override void Initialize(string name, NameValueCollection config)
        {
            int len;
            if (config != null)
            {
                if (int.TryParse(config["minRequiredPasswordLength"], out len))
                    m_MinPassword = len;
                config.Remove("minRequiredPasswordLength");
            }
            // A null name is replaced here, whereas ProviderBase.Initialize throws
            // ArgumentNullException when given a null name.
            base.Initialize(name ?? "MemoryMembershipProvider", config);
        }

        public override int MinRequiredPasswordLength { get { return m_MinPassword; } }

        static string _hash(string salt, string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }

        void _setPassword(User u, string password)
        {
            u.Salt = Guid.NewGuid().ToString("N");
            u.Hash = _hash(u.Salt, password);
        }

        /// <summary>
        /// Unlike SqlMembershipProvider with its default settings, this ignores the question,
        /// answer, isApproved and providerUserKey, and it neither checks the email nor requires it
        /// to be unique.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion,
            string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            lock (m_Users)
            {
                if (string.IsNullOrEmpty(username))
                    status = MembershipCreateStatus.InvalidUserName;
                else if (password == null || password.Length < m_MinPassword)
                    status = MembershipCreateStatus.InvalidPassword;
                else if (m_Users.ContainsKey(username))
                    status = MembershipCreateStatus.DuplicateUserName;
                else
                {
                    User u = new User { Email = email, Created = DateTime.Now };
                    _setPassword(u, password);
                    m_Users.Add(username, u);
                    status = MembershipCreateStatus.Success;
                    return _user(username, u);
                }
                return null;
            }
        }

        MembershipUser _user(string name, User u)
        {
            return new MembershipUser(this.Name, name, name, u.Email, null, null, true, false, u.Created, u.Created, u.Created, u.Created, DateTime.MinValue);
        }

        public override bool ValidateUser(string username, string password)
        {
            User u;
            // Failed attempts are not counted, so a user is never locked out, whereas
            // SqlMembershipProvider locks a user out after five failures by default.
            lock (m_Users)
                return username != null && password != null && m_Users.TryGetValue(username, out u) && u.Hash == _hash(u.Salt, password);
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            lock (m_Users)
            {
                if (!this.ValidateUser(username, oldPassword) || newPassword == null || newPassword.Length < m_MinPassword)
                    return false;
                _setPassword(m_Users[username], newPassword);
                return true;
            }
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            User u;
            lock (m_Users)
                return username != null && m_Users.TryGetValue(username, out u) ? _user(username, u) : null;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override string PasswordStrengthRegularExpression { get { return null; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }

        /// <summary>
        /// These members throw NotSupportedException, whereas SqlMembershipProvider carries them
        /// out.
        /// </summary>
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
