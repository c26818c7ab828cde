/*
 * Stores one Realm record holding the SHA-512 hex hash of the user's PIN and its length, never the
 * PIN itself. SetPIN writes or updates that record, CheckPIN hashes a candidate and compares it,
 * GetPINLength reports the length, and ClearPIN removes the record together with an encrypted
 * token file in Documents.
 */
using System.Linq;
using Realms;

namespace NorveNex.Models.Security
{
    [Preserve(AllMembers = true)]
    public class PIN : RealmObject
    {
        const string ENCRYPTED_TOKEN_PATH = "EncryptedToken";

        [Preserve]
        int PINLength { get; set; }

        [Preserve]
        string PINvalue { get; set; }

        /// <summary>
        /// Updates the first stored record when one exists, otherwise adds a new one; both paths
        /// run inside a Realm write.
        /// </summary>
        public static void SetPIN(string passedPIN)
        {
            // We do a query, in case a sync has overwritten our instance:
            var realmQuery = RealmManager.All<PIN>();

            if(realmQuery.Any())
            {
                var pin = realmQuery.First();

                RealmManager.Write(() =>
                {
                    pin.PINvalue = HashUtilities.GetHashFromString(passedPIN);
                    pin.PINLength = passedPIN.Length;
                });
            }
            else
            {
                RealmManager.Write(() =>
                {
                    RealmManager.AddOrUpdate(new PIN
                    {
                        PINvalue = HashUtilities.GetHashFromString(passedPIN),
                        PINLength = passedPIN.Length
                    });
                });
            }
        }

        /// <summary>
        /// UTF-32 uses four bytes per character, so a four-digit PIN fills 16 bytes and the
        /// remaining 16 stay zero; a PIN longer than eight characters would overrun the 32-byte
        /// array and throw.
        /// </summary>
        static byte[] GetEncryptionKeyFromPin(string PIN)
        {
            var utfBytes = System.Text.Encoding.UTF32.GetBytes(PIN);
            var paddedKey = new byte[32];

            for(int i = 0; i < utfBytes.Length; i++)
            {
                paddedKey[i] = utfBytes[i];
            }

            return paddedKey;
        }

        /// <summary>
        /// Returns 0 when no PIN record exists.
        /// </summary>
        public static int GetPINLength()
        {
            // We do a query, in case a sync has overwritten our instance:
            var realmQuery = RealmManager.All<PIN>();

            if(realmQuery.Any())
            {
                return realmQuery.First().PINLength;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns false when no PIN is stored; the hex comparison ignores case.
        /// </summary>
        public static bool CheckPIN(string PIN)
        {
            // We do a query, in case a sync has overwritten our instance:
            var realmQuery = RealmManager.All<PIN>();

            // Compare the hash's
            if(realmQuery.Any())
            {
                var pin = realmQuery.First();
                return HashUtilities.VerifyHash(PIN, pin.PINvalue);
            }
            else
            {
                return false;
            }
        }

        public static void ClearPIN()
        {
            RealmManager.RemoveAll<PIN>(false);

            FileHandler.DeleteFile(ENCRYPTED_TOKEN_PATH, FileHandler.FileLocation.Documents);
        }
    }
}
