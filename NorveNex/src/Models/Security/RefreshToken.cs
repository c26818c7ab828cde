/*
 * Stores at most one login refresh token in Realm: Save replaces whatever is stored, Get reads it
 * back, and Clear removes it.
 */
using Realms;
using System.Linq;

namespace NorveNex.Models.Security
{
    [Preserve(true, false)]
    public class RefreshToken : RealmObject
    {
        public string Token { get; set; }

        /// <summary>
        /// Realm builds stored objects through this parameterless constructor, and Preserve keeps
        /// it in linked builds.
        /// </summary>
        [Preserve]
        public RefreshToken() {}

        public RefreshToken(string token)
        {
            this.Token = token;
        }

        public static void Save(string token)
        {
            RealmManager.Write(() => {
                // Removing before adding, inside one write, keeps at most one token stored; a
                // blank token just clears the store.
                RealmManager.Realm.RemoveAll<RefreshToken>();
                if (!string.IsNullOrWhiteSpace(token))
                {
                    RealmManager.AddOrUpdate(new RefreshToken(token));
                }
            });
            
        }

        public static string Get()
        {
            var refreshTokens = RealmManager.All<RefreshToken>();
            if (refreshTokens == null) return null;
            // Gives null when no token is stored.
            return refreshTokens.FirstOrDefault()?.Token;
        }

        public static void Clear()
        {
            RealmManager.RemoveAll<RefreshToken>(false);
        }
    }
}
