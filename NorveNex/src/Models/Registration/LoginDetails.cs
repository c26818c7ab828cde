/*
 * Carries the user ID, per-location permissions as LocationPermissions entries, global permission
 * IDs, the moment the password expires and whether a password reset is required.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    public class LoginDetails
    {
        public Guid UserID { get; set; }

        public List<LocationPermissions> Locations { get; set; }

        public DateTimeOffset PasswordExpiredOn { get; set; }

        public List<Guid> GlobalPermissions { get; set; }

        /// <summary>
        /// Flag to tell the app if the user needs to reset their password (Mostly will be false)
        /// </summary>
        public bool PasswordResetRequired { get; set; }
    }
}
