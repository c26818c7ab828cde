/*
 * Holds one answer to a user's security question, identified by the question ID. It supplies a log
 * string that hides the answer and a content check that is handed off to a checker supplied by the
 * caller.
 */
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    public class SecurityQuestionAnswerGID : ISpecialLoggableObject, ICheckExplicit
    {


        public SecurityQuestionAnswerGID()
        {
        }

        public SecurityQuestionAnswerGID( string answerText, int userQuestionID = 0)
        {
            AnswerTextBase = answerText;
            UserSecurityQuestionID = userQuestionID;
        }

        public SecurityQuestionAnswerGID(SecurityQuestionAnswerGID copyFrom)
        {
            AnswerTextBase = copyFrom.AnswerTextBase;
            UserSecurityQuestionID = copyFrom.UserSecurityQuestionID;
        }

        public int UserSecurityQuestionID { get; set; }

        public string AnswerTextBase { get; set; }

        #region ISpecialLoggableObject Implementation
        /// <summary>
        /// Writes only the question ID: ID 3 gives "{ SecurityQuestionAnswerGID; User QuestionID 3;
        /// Answer: redacted } ", so the answer text never reaches a log through this method.
        /// </summary>
        public string LogString()
        {
            return

                "{ SecurityQuestionAnswerGID; User QuestionID " + UserSecurityQuestionID + "; Answer: redacted } ";
        }
        #endregion

        #region ICheckExplicit Implementation
        public bool HasNoExplicitContent(IContentChecker checker)
        {
            return checker.ValidatePublicContent(AnswerTextBase);
        }
        #endregion
    }
}
