/*
 * Holds the user-info result: the AccountUser, plus a Message that reads ErrorMessage and writes
 * ErrorTextAdditional.
 */
using NorveNex.Models.Security.User;

namespace NorveNex.Models.ServiceRequests.Security
{
    public class GetUserInfoResponse : BaseResponse
    {
        public AccountUser AccountUser { get; set; }
        public string Message { get => this.ErrorMessage; set => this.ErrorTextAdditional = value; }
    }
}
