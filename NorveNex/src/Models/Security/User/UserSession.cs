using System;
using System.Linq;
using Realms;
using Serilog;
using Xamarin.Essentials;

namespace NorveNex.Models.Security.User
{
    #region Custom Object Definition


    [Realms.Preserve(AllMembers = true)]
    public class UserSession : RealmObject
    {
        #region Private members

        static UserSession currentSession;

        #endregion

        #region Instance Props

        [Realms.Preserve]
        public string UserSessionID { get; set; }

        [Realms.Preserve]
        public AccountUser UserData { get; set; }


        /// <summary>
        ///     This will EITHER be a BusinessLocationID or a LocationGroupID. If LocationGroupID, the app needs to connect the
        ///     NorveNexAgent using the LocationGroup Toggle feature. This will save that hop.
        /// </summary>
        [Realms.Preserve]
        public string AuthenticationLocationID { get; set; }


        [Realms.Preserve]
        public string Token { get; set; }

        [Realms.Preserve]
        public string IdentityToken { get; set; }

        /// <summary>
        ///     The token for the NorveNex services, exchanged for the session token (TokenManager.GetAndStoreNorveNexToken).
        /// </summary>
        [Realms.Preserve]
        public string NorveNexToken { get; set; }

        #endregion

        #region Static Methods

        /// <summary>
        ///     A Device ONLY gets one UserSession. No Electron multiple login madness.
        /// </summary>
        public static void SetUserSession (UserSession session, bool renewed = false)
        {
            // A renewed session keeps the NorveNex token until a new one is fetched.
            if (renewed && session != null && session.NorveNexToken == null)
                session.NorveNexToken = GetSessionNorveNexToken();
            // A new session's token replaces the one TokenManager keeps in memory (and ends a forced sign-out's lock)
            if (!renewed)
                NorveNex.ServiceRequests.TokenManager.Reset();
            currentSession = session;
            RealmManager.Write(() =>
            {
                RealmManager.Realm.RemoveAll<UserSession>();
                RealmManager.AddOrUpdate (session);
            });

            Log.Information("User Session was set. Details: {@Details}", new { PatientIDMissing = string.IsNullOrEmpty (session?.UserData?.NorveNexPatientID).ToString() });
        }



        /// <summary>
        ///     There should only be a wipeout when the user AUTHENTICATES and not here
        /// </summary>
        public static UserSession GetUserSession()
        {
            //  check if this is running on the main thread
            //  then we can check the ref on a static var so that we do not have to
            //  re-query the data base each time
            if (MainThread.IsMainThread)
            {
                if (currentSession is null) {
                    currentSession = RealmManager.All<UserSession>().FirstOrDefault();
                }

                return currentSession;
            }

            // no need to check the static reference if not on the UIThread
            return RealmManager.All<UserSession>().FirstOrDefault();
        }


        public static string GetSessionToken ()
        {
            return GetUserSession()?.Token;
        }


        public static void SetSessionToken (string token)
        {
            var session = GetUserSession();

            if (session != null)
            {
                RealmManager.Write(() =>
                {
                    session.Token = token;
                    RealmManager.AddOrUpdate(session);
                });
            }
        }


        public static string GetSessionNorveNexToken()
        {
            return GetUserSession()?.NorveNexToken;
        }

        public static void SetSessionNorveNexToken(string token)
        {
            var session = GetUserSession();
            if (session != null)
                RealmManager.Write(() => session.NorveNexToken = token);
        }

        public static void SetPrimaryLocation(string authenticationLocationID)
        {
            var session = GetUserSession();
            if (session != null)
                RealmManager.Write(() => session.AuthenticationLocationID = authenticationLocationID);
        }

        public static void WipeUserSession()
        {
            currentSession = null;
            RealmManager.RemoveAll<UserSession>(false);
        }

        #endregion

        #region Computed Props

        public string DeviceID
        {
            get
            {
                return Device.DeviceID.GetDeviceID();
            }
        }

        #endregion

    }

    #endregion
}
