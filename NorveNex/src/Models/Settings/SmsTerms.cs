/*
 * Holds one version of SMS terms as returned with the version settings: its identifiers, the date
 * it takes effect, the user's language and the lines of legal text.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Realms;
using System.Collections.Generic;

namespace NorveNex.Models.Settings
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
