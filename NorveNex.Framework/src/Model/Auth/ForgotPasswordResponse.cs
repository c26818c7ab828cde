/*
 * Carries the nullable global user identifier returned by a forgot-password request.
 */
using System;

namespace NorveNex.Framework.Model.Auth
{
    public class ForgotPasswordResponse
    {
        public Nullable<Guid> GlobalUserId { get; set; }
    }
}
