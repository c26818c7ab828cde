/*
 * Adds the question text to an answer for use in requests. It exposes AnswerText and QuestionID
 * aliases for older request shapes, provides a cloning copy, and has logging and content checks
 * that also cover the question.
 */
using System;
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    public class SecurityQuestionAnswerReqGID : SecurityQuestionAnswerGID, ISpecialLoggableObject, ICheckExplicit, ICloneable
    {


        public SecurityQuestionAnswerReqGID()
        {
        }

        public SecurityQuestionAnswerReqGID(string questionText, string answerText, int userQuestionID = 0)
            : base(answerText, userQuestionID)
        {
            QuestionText = questionText;
        }

        public SecurityQuestionAnswerReqGID(SecurityQuestionAnswerReqGID copyFrom)
        :base(copyFrom)

        {
            QuestionText = copyFrom.QuestionText;
        }

        public object Clone()
        {
                return new SecurityQuestionAnswerReqGID(this);
        }

        public string QuestionText { get; set; }

        #region Properties to match legacy Request calls

        public string AnswerText => AnswerTextBase;

        public int QuestionID => UserSecurityQuestionID;
        #endregion


        #region ISpecialLoggableObject Implementation
        /// <summary>
        /// Because the class header lists the interfaces again, interface calls reach these new
        /// methods, while a call through a SecurityQuestionAnswerGID variable still reaches the
        /// base versions.
        /// </summary>
        public new string LogString()
        {
            return      "{ SecurityQuestionAnswerReqGID; Question '" + QuestionText + "'; " + base.LogString();
        }
        #endregion

        #region ICheckExplicit Implementation
        public new bool HasNoExplicitContent(IContentChecker checker)
        {
            // The answer is checked first, and if it fails the method returns false without
            // checking the question text.
            if (!base.HasNoExplicitContent(checker))
                return false;
            return checker.ValidatePublicContent(QuestionText);
        }
        #endregion
    }
}
