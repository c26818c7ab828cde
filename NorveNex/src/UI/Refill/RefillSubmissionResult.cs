using System.Collections.Generic;

namespace NorveNex.UI.Refill
{
    public struct RefillSubmissionResult
    {
        public List<string> AvailableNowRxNames; //Medication names that are instantly ready for pick up
        public List<string> DelayedRxNames; //Medication names that are queued up for next shift due to business rules
        public List<string> FailedRxNames; //Medication names that failed to go through, requiring user to (re)try submission.
        public List<string> FailedRxErrorMessages; //Reasons as to why Medications failed to go through.
        public bool IsError;
    }
}
