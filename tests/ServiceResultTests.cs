/*
 * Checks that Succeeded counts the four listed ServiceResult codes as success and an
 * incorrect-credentials result as failure.
 */
using NorveNex.Framework;
using Xunit;

namespace NorveNex.Tests
{
    public class ServiceResultTests
    {
        [Fact]
        public void OnlyTheFourAcceptedCodesCountAsSuccess()
        {
            Assert.True(ServiceResult.Success.Succeeded());
            Assert.True(ServiceResult.PasswordResetPending.Succeeded());
            Assert.True(ServiceResult.ImageNotFound.Succeeded());
            Assert.True(ServiceResult.PatientMedicationsNotFound.Succeeded());
            // One refused code stands for the failure side.
            Assert.False(ServiceResult.UsernamePasswordIncorrect.Succeeded());
        }
    }
}
