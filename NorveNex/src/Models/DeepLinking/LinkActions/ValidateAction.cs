/*
 * Handles a validation deep link. The constructor reads the validationcode parameter from the
 * link's parsed parameters and sets the action to run immediately. GetLinkAction returns the
 * private async method as a delegate without invoking it, so the caller decides when it runs.
 */
using NorveNex.Models.DeepLinking.LinkActions;
using System;
using System.Threading.Tasks;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class ValidateAction : DeepLinkBase, ILinkAction
    {
        private const string VALIDATION_CODE = "validationcode";
        public bool PerformActionImmediately { get; set; }
        public string ValidationCode { get; }
        
        public ValidateAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            PerformActionImmediately = true;
            // The base constructor has already run at this point, so AllParameters is read after
            // base initialisation.
            ValidationCode = DeepLinkUtilities.GetParameterValue(VALIDATION_CODE, AllParameters);
        }

        public Func<Task> GetLinkAction()
        {
            return ValidationLinkAction;
        }

        private async Task ValidationLinkAction()
        {
        }
    }
}
