/*
 * Joins required actions into one sentence, so enter a name, pick a date, accept terms gives You
 * must enter a name, pick a date and accept terms before continuing.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorveNex.Models.Utility
{
    public class ErrorMessageBuilder
    {
        public static string BuildErrorMessageFrom(List<string> ErrorMessages)
        {
            string returnedMessage = "You must ";

            foreach (var message in ErrorMessages)
            {
                // Separators are chosen by comparing values, so any entry equal to the last one
                // gets and before it, and any entry equal to the first one gets no separator.
                if (ErrorMessages.Count > 1)
                {
                    if (message == ErrorMessages.Last())
                        returnedMessage += string.Concat(" and ");
                    else if (message != ErrorMessages.First())
                        returnedMessage += string.Concat(", ");
                }

                returnedMessage += message;
            }

            returnedMessage += " before continuing.";

            return returnedMessage;
        }
    }
}
