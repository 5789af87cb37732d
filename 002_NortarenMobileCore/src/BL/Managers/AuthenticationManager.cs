/*
 * Manages the signed-in participant for the mobile client. It sends login and logout requests
 * through ServiceClient and stores the returned participant fields, an encrypted passcode and an
 * IsAuthenticated flag in SettingManager. It also keeps one ConferenceUsers system row per
 * conference. Login is asynchronous: Login keeps the plain password in currentPass, and the
 * completion handler passes the server result to UpdateAuthentification, which encrypts that
 * password, rebuilds the rows and copies the current conference's row into settings. CheckLogin
 * repeats the login with the stored passcode unless the last success was under ten minutes ago,
 * and a skip counter setting decides IsAuthenticationRequired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
namespace Nortaren.Mobile.Core.BL.Managers
{
    /// <summary>
    /// Used as a singleton through Instance, because the constructor is private; the login state
    /// itself lives in settings, the static fields and the currentPass field.
    /// </summary>
    public class AuthenticationManager
    {
        /// <summary>
        /// Payload of LoginCompleted and LogoutCompleted; ErrorMessage is null after a successful
        /// login and an empty string or a server message otherwise.
        /// </summary>
        public class AuthenticationEventArg: EventArgs
        {
            internal AuthenticationEventArg(bool isAuthenticated, string errorMessage)
            {
                IsAuthenticated = isAuthenticated;
                ErrorMessage = errorMessage;
            }

            public bool IsAuthenticated { get; private set; }
            public string ErrorMessage { get; private set; }
        }
        /// <summary>
        /// Number of skips after which IsAuthenticationRequired turns false, so the user is no
        /// longer asked to sign in.
        /// </summary>
        public const int MaxSkipCount = 3;
        public const string ConferenceUsersTableName = "ConferenceUsers";

        /// <summary>
        /// Settings key holding the skip counter; a successful login sets it to int.MinValue so it
        /// stays negative.
        /// </summary>
        const string SkipInfoSettingName = "AuthenticationSkipInfo";

        static AuthenticationManager instance = new AuthenticationManager();
        public static AuthenticationManager Instance { get { return instance; } }

        /// <summary>
        /// Lazily filled cache of the conference internal names that have a ConferenceUsers row;
        /// null means it will be reloaded on the next read.
        /// </summary>
        static List<string> autorisedConferenceInternalNames;

        /// <summary>
        /// Time of the last successful UpdateAuthentification; CheckLogin uses it to skip the
        /// server call within ten minutes.
        /// </summary>
        private static DateTime lastLoginTime = DateTime.MinValue;

        /// <summary>
        /// Key for Encryption when the passcode is encrypted into the UserPass setting and
        /// decrypted from it.
        /// </summary>
        static SecureString PassKey;

        /// <summary>
        /// Plain password between Login or CheckLogin and UpdateAuthentification, which encrypts it
        /// and then sets it to an empty string.
        /// </summary>
        string currentPass;

        /// <summary>
        /// Fills PassKey one character at a time, because SecureString has no constructor taking a
        /// string.
        /// </summary>
        static AuthenticationManager()
        {
            PassKey = new SecureString();
            foreach (var c in "PASS_KEY_PLACEHOLDER")
            {
                PassKey.AppendChar(c);
            }
        }

        AuthenticationManager()
        {
        }

        /// <summary>
        /// The first read loads the names from the stored ConferenceUsers rows; Logout and
        /// SaveParticipants reset the cache so that a later read reflects the table.
        /// </summary>
        public static List<string> AutorisedConferenceInternalNames
        {
            get
            {
                if (autorisedConferenceInternalNames == null)
                {
                    autorisedConferenceInternalNames = DataManager.GetSystemItems(AuthenticationManager.ConferenceUsersTableName).Select(o => o.GetValue<string>("InternalConferenceName")).ToList();
                }
                return autorisedConferenceInternalNames;
            }
            private set
            {
                autorisedConferenceInternalNames = value;
            }
        }

        /// <summary>
        /// Required only when the metadata enables authentication and the skip counter is between 0
        /// and MaxSkipCount-1. Example: 0, 1 or 2 skips give true, while 3 skips or the
        /// int.MinValue written after a login give false.
        /// </summary>
        public bool IsAuthenticationRequired
        {
            get
            {
                if (!CheckIfAuthenticationIsEnabled()) return false;

                var res = LoadSkipInfo();
                return res >= 0 && res < MaxSkipCount;
            }
        }

        public static bool IsUserAuthenticated
        {
            get { return SettingManager.GetSetting<bool>("IsAuthenticated"); }
        }

        public static long CurrentUserId
        {
            get { return SettingManager.GetSetting<long>("ParticipantId"); }

        }

        public static string CurrentUserCollectionName
        {
            get { return SettingManager.GetSetting<string>("ParticipantCollection"); }
        }

        /// <summary>
        /// Both the id and the collection must match the stored settings; the collection defaults
        /// to "Participants", the same default used when a participant is saved without one.
        /// </summary>
        public static bool CheckUserIsCurrent(long id, string collectionName = "Participants")
        {
            return id == AuthenticationManager.CurrentUserId && collectionName == CurrentUserCollectionName;
        }

        /// <summary>
        /// Adds one to the stored counter; after a login the counter is int.MinValue, so
        /// int.MinValue+1 stays negative and sign-in remains not required.
        /// </summary>
        public void SaveAuthenticationSkipped()
        {
            var curVal = LoadSkipInfo();
            SettingManager.SetSetting(SkipInfoSettingName, curVal + 1);
        }

        /// <summary>
        /// Only ParticipantId is mandatory and must be boxed as a long; the other keys fall back to
        /// "Participants" or an empty string. Permissions are joined with ";", so ["read","write"]
        /// becomes "read;write".
        /// </summary>
        public static void SaveAuthenticatedParticipant(Dictionary<string, object> participantDic)
        {
            SaveAuthenticatedParticipant(
                (long)participantDic["ParticipantId"],
                participantDic.ContainsKey("ParticipantCollection") ? (string)participantDic["ParticipantCollection"] : "Participants",
                participantDic.ContainsKey("FirstName") ? (string)participantDic["FirstName"] : string.Empty,
                participantDic.ContainsKey("LastName") ? (string)participantDic["LastName"] : string.Empty,
                participantDic.ContainsKey("Email") ? (string)participantDic["Email"] : string.Empty,
                participantDic.ContainsKey("Permissions") && participantDic["Permissions"] != null ? string.Join(";", (List<string>)participantDic["Permissions"]) : string.Empty
            );
        }

        /// <summary>
        /// Copies a stored ConferenceUsers row into settings; unlike the other overloads it also
        /// restores UserPass from the row's Passcode, which is already encrypted.
        /// </summary>
        public static void SaveAuthenticatedParticipant(BusinessEntityBase participant)
        {
            SaveAuthenticatedParticipant(
                participant.GetValue<long>("ParticipantId"),
                participant.GetValue<string>("ParticipantCollection"),
                participant.GetValue<string>("FirstName"),
                participant.GetValue<string>("LastName"),
                participant.GetValue<string>("Email"),
                participant.GetValue<string>("Permissions")
            );
            SettingManager.SetSetting("UserPass", participant.GetValue<string>("Passcode"));
        }

        /// <summary>
        /// Writes the participant fields but neither IsAuthenticated nor UserPass; callers set
        /// those themselves.
        /// </summary>
        public static void SaveAuthenticatedParticipant(long participantId, string participantCollectionName, string firstName, string lastName, string email, string permissionsString)
        {
            SettingManager.SetSetting("ParticipantId", participantId);
            SettingManager.SetSetting("ParticipantCollection", participantCollectionName);
            SettingManager.SetSetting("FirstName", firstName);
            SettingManager.SetSetting("LastName", lastName);
            SettingManager.SetSetting("Email", email);
            SettingManager.SetSetting("Permissions", permissionsString);
        }

        /// <summary>
        /// Authentication is on only when the Metadata parameter "Authentication" equals "True"
        /// ignoring case, so "true" or "TRUE" enable it and null or any other text disables it.
        /// </summary>
        public static bool CheckIfAuthenticationIsEnabled()
        {
            return string.Equals(DataManager.GetItemValue<string>("Parameter", "Authentication", "Metadata"), bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing or non-numeric setting makes TryParse leave res at 0, so an unset counter
        /// counts as no skips.
        /// </summary>
        public int LoadSkipInfo()
        {
            var val = SettingManager.GetSetting<string>(SkipInfoSettingName);
            int res;
            int.TryParse(val, out res);
            return res;
        }

        /// <summary>
        /// Returns before the server answers; the result arrives through LoginCompleted. An empty
        /// username is sent as null.
        /// </summary>
        public void Login(string password, string username = null, bool singleAuthorisation = false)
        {
            var serviceClient = new ServiceClient();
            // Subscribed per client and removed again in the handler, so each ServiceClient
            // reports only one login.
            serviceClient.OperationCompleted += LoginOperationCompleted;
            // Kept so that UpdateAuthentification can encrypt and store the password once the
            // server accepts it.
            currentPass = password;
            if (string.IsNullOrEmpty(username))
            {
                serviceClient.LoginAsync(password, null, singleAuthorisation);
            }
            else
            {
                serviceClient.LoginAsync(password, username, singleAuthorisation);
            }
        }

        /// <summary>
        /// The finally block clears local state even when the stored id fails to parse or the
        /// logout call throws; LogoutCompleted is raised in every case.
        /// </summary>
        public void Logout()
        {
            try
            {
                var userId = SettingManager.GetSetting<string>("ParticipantId");
                if (userId != null)
                {
                    new ServiceClient().LogoutAsync(long.Parse(userId));
                }
            }
            finally
            {
                SettingManager.SetSetting("ParticipantId", null);
                SettingManager.SetSetting("FirstName", null);
                SettingManager.SetSetting("LastName", null);
                SettingManager.SetSetting("Email", null);
                SettingManager.SetSetting("Permissions", null);
                SettingManager.SetSetting("UserPass", null);
                // Local chat, favourites, messages and all ConferenceUsers rows are removed along
                // with the participant settings.
                SettingManager.MobileUserId = Guid.Empty;
                SettingManager.SetSetting("IsAuthenticated", false);
                SettingManager.SetChatLastHistoryUpdateTime(new DateTime());
                DataManager.DeleteAllConferenceChatMessages();
                DataManager.ClearFavorites();
                DataManager.ClearMessages();
                DataManager.ClearSystemItems(AuthenticationManager.ConferenceUsersTableName);
                // Clears the cached list in place rather than nulling it, so
                // AutorisedConferenceInternalNames returns this now empty list.
                if (autorisedConferenceInternalNames != null)
                {
                    autorisedConferenceInternalNames.Clear();
                }
                LogoutCompleted(new AuthenticationEventArg(false, string.Empty));
            }
        }

        /// <summary>
        /// Unsubscribes first so the client does not call back twice. LoginCompleted is always
        /// raised from finally: success with a null error, a rejection with an empty string, or a
        /// server Exception or Error text.
        /// </summary>
        private void LoginOperationCompleted(object sender, ServiceOperationCompletedEventArgs e)
        {
            ((ServiceClient)sender).OperationCompleted -= LoginOperationCompleted;
            var success = false;
            string error = null;
            try
            {
                if (e.Success == true)
                {
                    var res = e.Result;
                    success = (bool)res["IsAuthenticated"];
                    if (success)
                    {
                        UpdateAuthentification(res); 
                    }
                    else
                    {
                        error = string.Empty;
                    }
                }
                else
                {
                    bool hasException = e.Result.ContainsKey("Exception");
                    bool hasError = e.Result.ContainsKey("Error");

                    // A non-null "Exception" entry wins over "Error"; if neither is present or
                    // both are null, the message is an empty string.
                    error = hasException && e.Result["Exception"] != null
                        ? (string)e.Result["Exception"]
                        : (hasError && e.Result["Error"] != null
                            ? (string)e.Result["Error"]
                            : string.Empty);
                }
            }
            catch (Exception)
            {
                // Any failure while reading the result, for example a missing key or a wrong cast,
                // is reported as a failed login with an empty message.
                error = string.Empty;
            }
            finally
            {
                LoginCompleted(new AuthenticationEventArg(success, error));
            }
        }

        /// <summary>
        /// Silently renews the session with the stored encrypted passcode. It returns false only
        /// when the server explicitly rejects the credentials.
        /// </summary>
        public async Task<Boolean> CheckLogin(Boolean singleAuthorisation)
        {
            try
            {
                // Example: if the last success was 4 minutes ago, this returns true without any
                // call; after 10 minutes it logs in again.
                if(DateTime.Now - lastLoginTime < new TimeSpan(0, 10, 0))
                {
                    return true;
                }

                try
                {
                    var sc = new ServiceClient();
                    {
                        // The key is copied to unmanaged memory, read into a string and the buffer
                        // zeroed and freed, the same steps SetCurrentPass uses.
                        var secureStringPointer = Marshal.SecureStringToGlobalAllocUnicode(PassKey);
                        var key = Marshal.PtrToStringUni(secureStringPointer);
                        Marshal.ZeroFreeGlobalAllocUnicode(secureStringPointer);
                        var encryptedPass = SettingManager.GetSetting<String>("UserPass");
                        // Decrypted into currentPass because UpdateAuthentification encrypts
                        // currentPass back into UserPass on success.
                        currentPass = Encryption.SimpleDecryptWithPassword(encryptedPass, key);
                    }
                    // LoginAwaitable is run on a worker thread so the caller is not blocked.
                    var result = await Task.Run(() => sc.LoginAwaitable(currentPass, null, singleAuthorisation));
                    if (result.Success == true)
                    {
                        if ((bool)result.Result["IsAuthenticated"])
                        {
                            UpdateAuthentification(result.Result);
                        } else
                        {
                            return false;
                        }
                    }
                } catch (Exception e)
                {
                    Console.WriteLine("UserCheck exception: {0}", e);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Order matters: SetCurrentPass must write UserPass before SaveParticipants reads it,
        /// because each saved row stores that encrypted value as its Passcode.
        /// </summary>
        void UpdateAuthentification(Dictionary<string, object> result)
        {
            lastLoginTime = DateTime.Now;
            SetCurrentPass(currentPass);

            // A "Participants" entry maps conference internal names to participant data, so the
            // whole table is replaced; otherwise the result itself is the participant for the
            // current conference.
            if (result.ContainsKey("Participants"))
            {
                DataManager.ClearSystemItems(AuthenticationManager.ConferenceUsersTableName);
                SaveParticipants((Dictionary<string, Dictionary<string, object>>)result["Participants"], SettingManager.GetSetting<string>("UserPass"));
            }
            else
            {
                // Only the current conference's row is replaced; rows for other conferences stay.
                var existing = DataManager.GetSystemItems(AuthenticationManager.ConferenceUsersTableName).FirstOrDefault(o => o.GetValue<string>("InternalConferenceName") == SettingManager.CurrentConferenceInternalName);
                if (existing != null)
                {
                    DataManager.DeleteSystemItem(existing.ID, AuthenticationManager.ConferenceUsersTableName);
                }
                var d = new Dictionary<string, Dictionary<string, object>>();
                d.Add(EntitiesManager.CurrentConference.InternalName, result);

                SaveParticipants(d, SettingManager.GetSetting<string>("UserPass"));
            }

            currentPass = string.Empty;

            // Copies the current conference's fresh row, including its passcode, back into the
            // settings.
            UppdateCurrentUser();

            SettingManager.SetSetting("IsAuthenticated", true);
            // int.MinValue keeps the counter negative even after later skips, so
            // IsAuthenticationRequired stays false.
            SettingManager.SetSetting(SkipInfoSettingName, int.MinValue);
        }

        /// <summary>
        /// Encrypts with the key held in PassKey and stores only the encrypted text in UserPass.
        /// </summary>
        static void SetCurrentPass(string pass)
        {
            var secureStringPointer = Marshal.SecureStringToGlobalAllocUnicode(PassKey);
            var key = Marshal.PtrToStringUni(secureStringPointer);
            Marshal.ZeroFreeGlobalAllocUnicode(secureStringPointer);

            var encryptedPass = Encryption.SimpleEncryptWithPassword(pass, key);
            SettingManager.SetSetting("UserPass", encryptedPass);
        }

        /// <summary>
        /// When no row exists for the current conference, the settings are cleared only if
        /// EntitiesManager.FilterConferences is false; otherwise the previous user stays.
        /// </summary>
        public static void UppdateCurrentUser()
        {
            var existing = DataManager.GetSystemItems(AuthenticationManager.ConferenceUsersTableName).FirstOrDefault(o => o.GetValue<string>("InternalConferenceName") == SettingManager.CurrentConferenceInternalName);
            if (existing != null)
            {
                AuthenticationManager.SaveAuthenticatedParticipant(existing);
                SettingManager.SetSetting("IsAuthenticated", true);
            }
            else
                if (!EntitiesManager.FilterConferences)
                {
                    SettingManager.SetSetting("ParticipantId", null);
                    SettingManager.SetSetting("FirstName", null);
                    SettingManager.SetSetting("LastName", null);
                    SettingManager.SetSetting("Email", null);
                    SettingManager.SetSetting("Permissions", null);
                    SettingManager.SetSetting("IsAuthenticated", false);
                    SettingManager.SetSetting("UserPass", null);
                }
        }

        /// <summary>
        /// Builds one ConferenceUsers entity per conference key and saves them in one call; entries
        /// that are null or empty are skipped.
        /// </summary>
        void SaveParticipants(Dictionary<string, Dictionary<string, object>> participants, string passcode)
        {
            if (AutorisedConferenceInternalNames == null)
            {
                AutorisedConferenceInternalNames = new List<string>();
            } else {
                autorisedConferenceInternalNames = null;
            }


            var list = new List<BusinessEntityBase>();
            foreach (var item in participants)
            {
                var part = item.Value;
                if (part != null && part.Count > 0)
                {
                    var e = new BusinessEntityBase(EntitiesManager.SystemEntities[ConferenceUsersTableName]);
                    // Each saved conference name is also added to the cached list.
                    AutorisedConferenceInternalNames.Add(item.Key);
                    e.Fields["InternalConferenceName"].Value = item.Key;
                    e.Fields["ParticipantId"].Value = (long)part["ParticipantId"];
                    e.Fields["ParticipantCollection"].Value = part.ContainsKey("ParticipantCollection")
                        ? (string)part["ParticipantCollection"]
                        : "Participants";
                    e.Fields["FirstName"].Value = part.ContainsKey("FirstName") ? (string)part["FirstName"] : string.Empty;
                    e.Fields["LastName"].Value = part.ContainsKey("LastName") ? (string)part["LastName"] : string.Empty;
                    e.Fields["Email"].Value = part.ContainsKey("Email") ? (string)part["Email"] : string.Empty;
                    // A null Permissions list is joined as an empty list, giving an empty string.
                    e.Fields["Permissions"].Value = part.ContainsKey("Permissions")
                        ? string.Join(";", (List<string>)part["Permissions"] ?? new List<string>())
                        : string.Empty;
                    // Every row gets the same encrypted passcode read from UserPass.
                    e.Fields["Passcode"].Value = passcode;
                    list.Add(e);
                }
            }

            DataManager.SaveSystemItems(list, AuthenticationManager.ConferenceUsersTableName, true);
        }

        /// <summary>
        /// Initialised with empty delegates so they can be raised without a null check when there
        /// are no subscribers.
        /// </summary>
        public event Action<AuthenticationEventArg> LoginCompleted = delegate { };
        public event Action<AuthenticationEventArg> LogoutCompleted = delegate { };
    }
}
