/*
 * Holds one version of SMS terms: its IDs, effective and creation times, user language, and legal
 * text as a sequence of strings.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.ServiceRequests.Legal
{
    public class SmsTerms
    {
        public int SmsTermsApplicationID { get; set; }

        public DateTimeOffset EffectiveDate { get; set; }

        public int SmsTermsID { get; set; }

        public string UserLanguage { get; set; }

        public IEnumerable<string> LegalLanguage { get; set; }

        public DateTimeOffset CreatedOn { get; set; }
    }
}
