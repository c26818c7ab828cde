/*
 * Turns an integer error code into user-facing text through the allErrors table, which is keyed by
 * ErrorCodeEnum. ErrorCodeToText casts the integer and looks it up. It replaces the two generic
 * codes, and any failed lookup, with the shared AppResources.ServerUnknownErrorMessage, so an
 * unmapped code does not throw.
 */
using System.Collections.Generic;

namespace NorveNex.Models
{
    public class ErrorCodes
    {
        /// <summary>
        /// Public and mutable, so entries added or replaced at runtime change what ErrorCodeToText
        /// returns. ErrorCodeToText never returns the texts for PRXEUnexpectedError and
        /// PRXEUnknown, because it substitutes the resource message for them.
        /// </summary>
        public static Dictionary<ErrorCodeEnum, string> allErrors = new Dictionary<ErrorCodeEnum, string>
        {
            { ErrorCodeEnum.PRXEInvalidLogin, "Incorrect username or password." },
            { ErrorCodeEnum.PRXEUnknown, "An unknown error has occurred. Administrators have been notified" },
            { ErrorCodeEnum.PRXEAuth, "Unable to verify security authorization. Please log out." },
            { ErrorCodeEnum.PRXEInvalidInfo, "We were unable to verify your information. Please check the information you entered." },
            { ErrorCodeEnum.PRXEUsernameTaken, "That username is already in use." },
            { ErrorCodeEnum.PRXEEmailTaken, "That email address is already in use." },
            { ErrorCodeEnum.PRXEAccountLocked, "Unable to login at this time."},
            { ErrorCodeEnum.PRXEInvalidPassword, "Invalid password." },
            { ErrorCodeEnum.PRXENoRefillsRequested, "No refills requested." },
            { ErrorCodeEnum.PRXERefillAlreadyRequested, "You have already submitted a refill request for these prescriptions." },
            { ErrorCodeEnum.PRXEProblemGettingUsername, "There was a problem getting your username. Please try again. Site administrators have been notified." },
            { ErrorCodeEnum.PRXEProblemResettingPassword, "There was a problem resetting your password. Please try again. Site administrators have been notified." },
            { ErrorCodeEnum.PRXEUnknownLocation, "Unable to determine your pharmacy information. Please contact the pharmacy for assistance." },
            { ErrorCodeEnum.PRXEPleaseCheckEmail, "Please check your email to reset your password via our website." },
            { ErrorCodeEnum.PRXEPharmacyNotSupported, "Your pharmacy does not currently support mobile app service. If you believe this is incorrect, please contact them." },
            { ErrorCodeEnum.PRXECommunicationProblem, "There was a problem communicating with the server. Please try again later." },
            { ErrorCodeEnum.PRXEPatientAlreadyRegistered, "You have already registered this patient." },
            { ErrorCodeEnum.PRXEDeviceIDIsInvalid, "Invalid Device ID." },
            { ErrorCodeEnum.PRXEInvalidRequest, "Invalid Request."},
            { ErrorCodeEnum.PRXEBadPassword, "Invalid Password."},
            { ErrorCodeEnum.PRXEAttemptedToDeletePrimaryLocation, "The primary location cannot be deleted."},
            { ErrorCodeEnum.PRXEDeviceAuthNoEmailOrMobilePhoneRegister, "There is no email or mobile phone registered for this account to receive the authentication code."},
            { ErrorCodeEnum.PRXEDeviceAuthRegistrationHasExpired, "The device authorization registration has expired."},
            { ErrorCodeEnum.PRXEDeviceAuthAuthenticationCodeWasInvalid, "The authentication code was invalid."},
            { ErrorCodeEnum.PRXEDeviceAuthAuthenticationCodeHasExpired, "The authentication code has expired."},
            { ErrorCodeEnum.PRXEDeviceNotAuthorizedForAccount, "Your device is not authorized for this account."},
            { ErrorCodeEnum.PRXEDeviceNotAuthorizedForRecord, "Your device is not authorized for this record."},
            { ErrorCodeEnum.PRXENoInternetConnection, "A connection to the internet must be available. Please connect and try again."},
            { ErrorCodeEnum.PRXEUnexpectedError, "An unexpected error has occurred."}
        };

        public static string ErrorCodeToText(int errorCode)
        {
            try
            {
                // Casting an int to an enum does not fail even for values the enum does not
                // define, so an unknown code only surfaces at the lookup below.
                var errorEnum = (ErrorCodeEnum)errorCode;
                // Throws KeyNotFoundException for a code with no entry, such as an integer the
                // enum does not define, and the catch turns that into the generic message.
                var errorText = allErrors[errorEnum];

                // This check runs after the lookup, so these two codes still need table entries.
                // Without an entry, either code would go through the catch instead, with the same
                // result.
                if (errorEnum == ErrorCodeEnum.PRXEUnexpectedError || errorEnum == ErrorCodeEnum.PRXEUnknown)
                    return AppResources.ServerUnknownErrorMessage;

                return errorText;
            }
            catch
            {
                return AppResources.ServerUnknownErrorMessage;
            }
        }
    }
}
