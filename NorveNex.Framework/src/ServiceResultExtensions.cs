/*
 * Decides which service result codes count as success.
 */
namespace NorveNex.Framework
{
    public static class ServiceResultExtensions
    {
        public static bool Succeeded(this ServiceResult resultCode)
        {
            switch (resultCode)
            {
                // These four codes all return true, so a missing image or missing medication list
                // does not count as a failure; any other code returns false.
                case ServiceResult.Success:
                case ServiceResult.PasswordResetPending:
                case ServiceResult.ImageNotFound:
                case ServiceResult.PatientMedicationsNotFound:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

    }
}
