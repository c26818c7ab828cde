/*
 * Pairs a user's security question ID with its text, without any answer.
 */
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    public class SecurityQuestionUserGID
    {
        public int UserSecurityQuestionID { get; set; }

        public string SecurityQuestionText { get; set; }

        public SecurityQuestionUserGID()
        {
        }
    }
}
