/*
 * Contract for writing audit log entries, each call returning a ServiceResult; both overloads take
 * the same thirteen fields, one with Guid? identifiers and one with strings.
 */
using System;
using NorveNex.Framework;

namespace NorveNex.Models.Registration
{
    public interface INorveNexAuditLogger
    {
        ServiceResult AddAuditLogEntry(AuditLogEventType EventType, Guid? GlobalUserID, string Username, string AuthenticationToken, string OriginIP, string UserAgent, string PrivateData, string Data, string PrivatePostData, string PostData, Guid? NorveNexPatientID, DateTimeOffset? LogOn, Guid? PortalID);
        /// <summary>
        /// A call that passes an untyped null for GlobalUserID, NorveNexPatientID and PortalID fits
        /// both overloads and will not compile; typing one of the nulls selects an overload.
        /// </summary>
        ServiceResult AddAuditLogEntry(AuditLogEventType EventType, string GlobalUserID, string Username, string AuthenticationToken, string OriginIP, string UserAgent, string PrivateData, string Data, string PrivatePostData, string PostData, string NorveNexPatientID, DateTimeOffset? LogOn, string PortalID);
    }
}
