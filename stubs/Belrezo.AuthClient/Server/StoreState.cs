// Stands in for the store server's sign-in and account service: the in-memory store loaded from
// the seed file, with accounts and sessions. Catalogue, commerce and content parts live in the
// other StoreState files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;

namespace Belrezo.AuthClient.Server
{
    internal partial class StoreState
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s,;]+@[^@\s,;]+\.[^@\s,;]+$", RegexOptions.Compiled);

        private readonly object _sync = new object();
        private readonly StoreSeed _seed;
        private readonly string _dataFolder;
        private readonly List<Account> _accounts = new List<Account>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>(StringComparer.Ordinal);
        private readonly List<OutgoingMail> _outbox = new List<OutgoingMail>();
        private readonly List<object> _referrals = new List<object>();
        private int _nextAccountId = 1;

        private StoreState(StoreSeed seed, string dataFile)
        {
            _seed = seed;
            _dataFolder = Path.GetDirectoryName(dataFile);
            ContentFolder = Path.GetFullPath(Path.Combine(_dataFolder, string.IsNullOrEmpty(seed.ContentFolder) ? "content" : seed.ContentFolder));
        }

        /// <summary>Content folder named by the seed file, used when the content channel names none.</summary>
        public string ContentFolder { get; private set; }

        public static StoreState Load(string dataFile)
        {
            StoreSeed seed = StoreSeed.Load(dataFile);
            var store = new StoreState(seed, dataFile);
            store.Seed();
            return store;
        }

        private void Seed()
        {
            foreach (SeedAccount a in _seed.Accounts)
            {
                var account = new Account
                {
                    Id = _nextAccountId++,
                    Email = (a.Email ?? string.Empty).Trim(),
                    UserName = a.UserName,
                    FirstName = a.FirstName,
                    LastName = a.LastName,
                    FullName = (a.FirstName + " " + a.LastName).Trim(),
                    Address1 = a.Address1,
                    Address2 = a.Address2,
                    City = a.City,
                    State = a.State,
                    Zip = a.Zip,
                    Country = a.Country,
                    PhoneNumber = a.PhoneNumber,
                    Status = ParseName(a.Status, default(AccountStatus)),
                    StoreCredit = a.StoreCredit,
                    Age = a.Age,
                    ReferralCode = Guid.NewGuid(),
                    DateCreated = DateTime.Now
                };
                SetPassword(account, a.Password ?? string.Empty);
                _accounts.Add(account);
            }

            SeedCatalog();
        }

        #region helpers

        /// <summary>Parses an enumeration value by name; unknown or empty names give the fallback.</summary>
        internal static T ParseName<T>(string name, T fallback) where T : struct
        {
            T value;
            if (!string.IsNullOrWhiteSpace(name) && Enum.TryParse(name.Trim(), true, out value))
            {
                return value;
            }

            return fallback;
        }

        /// <summary>
        /// Turns a path from the seed file into a URI the client can load: empty stays empty,
        /// absolute URIs stay as they are, relative paths become file URIs under the data folder
        /// (only when the file exists).
        /// </summary>
        private string ResolveMedia(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                return path;
            }

            string full = Path.GetFullPath(Path.Combine(_dataFolder, path));
            return File.Exists(full) ? new Uri(full).AbsoluteUri : string.Empty;
        }

        private static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password));
                return Convert.ToBase64String(bytes);
            }
        }

        private static void SetPassword(Account account, string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            account.PasswordSalt = Convert.ToBase64String(salt);
            account.PasswordHash = Hash(account.PasswordSalt, password);
        }

        private static bool CheckPassword(Account account, string password)
        {
            return account != null && password != null && account.PasswordHash == Hash(account.PasswordSalt, password);
        }

        internal static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailPattern.IsMatch(email.Trim());
        }

        private static bool IsValidPassword(string password)
        {
            return !string.IsNullOrEmpty(password) && password.Length >= 4 && password.IndexOf(',') < 0;
        }

        private static bool IsValidUserName(string userName)
        {
            return !string.IsNullOrWhiteSpace(userName) && userName.Trim().Length <= 32;
        }

        private static bool IsValidZip(string zip, string country)
        {
            if (string.IsNullOrWhiteSpace(zip))
            {
                return true;
            }

            zip = zip.Trim();
            if (string.Equals(country, "USA", StringComparison.OrdinalIgnoreCase) || string.Equals(country, "US", StringComparison.OrdinalIgnoreCase))
            {
                return Regex.IsMatch(zip, @"^\d{5}(-\d{4})?$");
            }

            return Regex.IsMatch(zip, @"^[A-Za-z0-9 \-]{2,12}$");
        }

        private Account FindAccountByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }

            email = email.Trim();
            return _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private Account FindAccount(int id)
        {
            return _accounts.FirstOrDefault(a => a.Id == id);
        }

        /// <summary>Checks credentials given as e-mail (or, failing that, a unique user name) and password.</summary>
        private Account FindByCredentials(string login, string password)
        {
            Account account = FindAccountByEmail(login);
            if (account == null && !string.IsNullOrWhiteSpace(login))
            {
                var byName = _accounts.Where(a => string.Equals(a.UserName, login.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                account = byName.Count == 1 ? byName[0] : null;
            }

            return CheckPassword(account, password) ? account : null;
        }

        private ClientUser ToClientUser(Account a)
        {
            return new ClientUser
            {
                UserName = a.UserName,
                Email = a.Email,
                FirstName = a.FirstName,
                LastName = a.LastName,
                FullName = a.FullName,
                Address1 = a.Address1,
                Address2 = a.Address2,
                City = a.City,
                State = a.State,
                Zip = a.Zip,
                Country = a.Country,
                PhoneNumber = a.PhoneNumber ?? string.Empty,
                SubscribeToNewsletter = a.SubscribeToNewsletter,
                AccountStatusId = a.Status,
                StoreCredit = a.StoreCredit,
                ReferralCode = a.ReferralCode,
                ReferredByUserReferralCode = a.ReferredByReferralCode
            };
        }

        #endregion

        #region sessions

        /// <summary>Returns the live session for a token and marks it used; null when absent or expired.</summary>
        internal Session TouchSession(string token)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(token);
                if (session != null)
                {
                    session.LastSeenUtc = DateTime.UtcNow;
                }

                return session;
            }
        }

        internal bool IsSessionAlive(string token)
        {
            lock (_sync)
            {
                return PeekSessionLocked(token) != null;
            }
        }

        private Session PeekSessionLocked(string token)
        {
            Session session;
            if (string.IsNullOrEmpty(token) || !_sessions.TryGetValue(token, out session))
            {
                return null;
            }

            int minutes = _seed.SessionTimeoutMinutes > 0 ? _seed.SessionTimeoutMinutes : 30;
            if (DateTime.UtcNow - session.LastSeenUtc > TimeSpan.FromMinutes(minutes))
            {
                _sessions.Remove(token);
                return null;
            }

            return session;
        }

        /// <summary>Checks the credentials and opens a session; null when they do not match.</summary>
        internal Session OpenSession(string email, string password, HardwareSettings hw, out ClientUser user, out int age)
        {
            user = null;
            age = 0;
            lock (_sync)
            {
                Account account = FindByCredentials(email, password);
                if (account == null)
                {
                    return null;
                }

                var session = new Session
                {
                    Token = Guid.NewGuid().ToString("N"),
                    AccountId = account.Id,
                    MachineId = hw == null ? Guid.Empty : hw.MachineId,
                    Hardware = hw,
                    LastSeenUtc = DateTime.UtcNow
                };
                _sessions.Add(session.Token, session);
                user = ToClientUser(account);
                age = account.Age;
                return session;
            }
        }

        internal bool CloseSession(string token)
        {
            lock (_sync)
            {
                return !string.IsNullOrEmpty(token) && _sessions.Remove(token);
            }
        }

        internal void SetAge(string token, int age)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(token);
                Account account = session == null ? null : FindAccount(session.AccountId);
                if (account != null && age > 0)
                {
                    account.Age = age;
                }
            }
        }

        #endregion

        #region accounts

        internal bool CreateUser(ClientUser user, out UserModifyStatus status, out string errMsg)
        {
            status = UserModifyStatus.GeneralError;
            errMsg = string.Empty;
            if (user == null)
            {
                status = UserModifyStatus.POST_DATA_INCOMPLETE;
                errMsg = "No account information was sent.";
                return false;
            }

            lock (_sync)
            {
                if (string.IsNullOrWhiteSpace(user.Email))
                {
                    status = UserModifyStatus.REQUIRED_FIELD_MISSING;
                    errMsg = "An e-mail address is required.";
                    return false;
                }

                if (!IsValidEmail(user.Email))
                {
                    status = UserModifyStatus.EMAIL_INVALID;
                    errMsg = "The e-mail address is not valid.";
                    return false;
                }

                if (FindAccountByEmail(user.Email) != null)
                {
                    status = UserModifyStatus.EMAIL_EXISTS;
                    errMsg = "An account already uses this e-mail address.";
                    return false;
                }

                if (!IsValidPassword(user.Password))
                {
                    status = UserModifyStatus.PASSWORD_INVALID;
                    errMsg = "The password must have at least 4 characters and no commas.";
                    return false;
                }

                if (!IsValidUserName(user.UserName))
                {
                    status = UserModifyStatus.USERNAME_INVALID;
                    errMsg = "The user name must have 1 to 32 characters.";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(user.FirstName) || string.IsNullOrWhiteSpace(user.LastName))
                {
                    status = UserModifyStatus.REQUIRED_FIELD_MISSING;
                    errMsg = "First and last name are required.";
                    return false;
                }

                var account = new Account
                {
                    Id = _nextAccountId++,
                    DateCreated = DateTime.Now,
                    ReferralCode = Guid.NewGuid(),
                    Status = default(AccountStatus)
                };
                CopyProfile(user, account);
                SetPassword(account, user.Password);

                // The referrer is recorded only when the code belongs to an existing account.
                if (user.ReferredByUserReferralCode != Guid.Empty && _accounts.Any(a => a.ReferralCode == user.ReferredByUserReferralCode))
                {
                    account.ReferredByReferralCode = user.ReferredByUserReferralCode;
                }

                _accounts.Add(account);
                status = UserModifyStatus.SUCCESS;
                return true;
            }
        }

        private static void CopyProfile(ClientUser user, Account account)
        {
            account.Email = user.Email.Trim();
            account.UserName = user.UserName.Trim();
            account.FirstName = user.FirstName;
            account.LastName = user.LastName;
            account.FullName = string.IsNullOrWhiteSpace(user.FullName) ? (user.FirstName + " " + user.LastName).Trim() : user.FullName;
            account.Address1 = user.Address1;
            account.Address2 = user.Address2;
            account.City = user.City;
            account.State = user.State;
            account.Zip = user.Zip;
            account.Country = user.Country;
            account.PhoneNumber = user.PhoneNumber;
            account.SubscribeToNewsletter = user.SubscribeToNewsletter;
        }

        /// <summary>
        /// Finds the account by e-mail and old password (or, when the e-mail is being changed, the
        /// session's account with that password) and overwrites its profile.
        /// </summary>
        internal bool UpdateUser(ClientUser user, string email, string oldPassword, string sessionToken, out UserModifyStatus status, out string errMsg)
        {
            status = UserModifyStatus.GeneralError;
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = FindAccountByEmail(email);
                if (account == null)
                {
                    Session session = PeekSessionLocked(sessionToken);
                    account = session == null ? null : FindAccount(session.AccountId);
                }

                if (account == null)
                {
                    status = UserModifyStatus.INVALID_EMAIL;
                    errMsg = "No account uses this e-mail address.";
                    return false;
                }

                if (!CheckPassword(account, oldPassword))
                {
                    status = UserModifyStatus.INVALID_PASSWORD;
                    errMsg = "The current password is not correct.";
                    return false;
                }

                if (user == null)
                {
                    status = UserModifyStatus.POST_DATA_INCOMPLETE;
                    errMsg = "No account information was sent.";
                    return false;
                }

                if (!IsValidEmail(user.Email))
                {
                    status = UserModifyStatus.INVALID_EMAIL;
                    errMsg = "The e-mail address is not valid.";
                    return false;
                }

                Account other = FindAccountByEmail(user.Email);
                if (other != null && other != account)
                {
                    status = UserModifyStatus.USER_ALREADY_EXISTED;
                    errMsg = "Another account already uses this e-mail address.";
                    return false;
                }

                // An empty new password keeps the current one.
                if (!string.IsNullOrEmpty(user.Password) && !IsValidPassword(user.Password))
                {
                    status = UserModifyStatus.INVALID_PASSWORD;
                    errMsg = "The password must have at least 4 characters and no commas.";
                    return false;
                }

                if (!IsValidUserName(user.UserName))
                {
                    status = UserModifyStatus.INVALID_USERNAME;
                    errMsg = "The user name must have 1 to 32 characters.";
                    return false;
                }

                if (!IsValidZip(user.Zip, user.Country))
                {
                    status = UserModifyStatus.INVALID_ZIP;
                    errMsg = "The postal code is not valid.";
                    return false;
                }

                CopyProfile(user, account);
                if (!string.IsNullOrEmpty(user.Password))
                {
                    SetPassword(account, user.Password);
                }

                account.Status = default(AccountStatus);
                status = UserModifyStatus.SUCCESS;
                return true;
            }
        }

        internal bool ResetPassword(string email, out string errMsg)
        {
            errMsg = string.Empty;
            lock (_sync)
            {
                if (!IsValidEmail(email))
                {
                    errMsg = "The e-mail address is not valid.";
                    return false;
                }

                Account account = FindAccountByEmail(email);
                if (account == null)
                {
                    errMsg = "No account uses this e-mail address.";
                    return false;
                }

                string token = Guid.NewGuid().ToString("N");
                _outbox.Add(new OutgoingMail
                {
                    To = account.Email,
                    Subject = "Password reset",
                    Body = "Use this code to choose a new password: " + token,
                    DateQueued = DateTime.Now
                });
                return true;
            }
        }

        internal bool ChangePassword(string email, string oldPassword, string newPassword)
        {
            lock (_sync)
            {
                Account account = FindAccountByEmail(email);
                if (!CheckPassword(account, oldPassword) || !IsValidPassword(newPassword))
                {
                    return false;
                }

                SetPassword(account, newPassword);
                return true;
            }
        }

        internal ClientUser GetUser(string sessionToken)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(sessionToken);
                Account account = session == null ? null : FindAccount(session.AccountId);
                return account == null ? null : ToClientUser(account);
            }
        }

        internal bool AddReferrals(string sessionToken, List<UserReferral> referrals)
        {
            lock (_sync)
            {
                if (PeekSessionLocked(sessionToken) == null || referrals == null || referrals.Count == 0)
                {
                    return false;
                }

                _referrals.AddRange(referrals.Where(r => r != null));
                return true;
            }
        }

        #endregion
    }
}
