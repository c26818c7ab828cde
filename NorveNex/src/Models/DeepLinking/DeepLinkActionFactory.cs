/*
 * Turns an incoming link into an in-app action object by reading the link's action text and
 * mapping it to one of the action types.
 */
using NorveNex.Models.DeepLinking.LinkActions;
using System;

namespace NorveNex.Models.DeepLinking
{
    public class DeepLinkActionFactory
    {
        public ILinkAction GetLinkAction(Uri deepLinkUri)
        {
            // The action text is pulled from the URI and then mapped to an action type; each
            // action object receives the whole URI.
            string actionText = DeepLinkUtilities.GetActionText(deepLinkUri);
            DeepLinkActionType actionType = DeepLinkUtilities.GetActionType(actionText);

            switch (actionType)
            {
                case DeepLinkActionType.Messaging:
                    return new MessagingPatientAction(deepLinkUri);
                case DeepLinkActionType.Profile:
                    return new ProfilePatientAction(deepLinkUri);
                case DeepLinkActionType.Refill:
                    return new RefillPatientAction(deepLinkUri);
                case DeepLinkActionType.Reminder:
                    return new ReminderPatientAction(deepLinkUri);
                case DeepLinkActionType.Validate:
                    return new ValidateAction(deepLinkUri);
                case DeepLinkActionType.Registration:
                    return new RegistrationAction(deepLinkUri);
                case DeepLinkActionType.Login:
                    return new LoginAction(deepLinkUri);
                // Unrecognised types yield UnknownAction, so this method always returns an action
                // object.
                default:
                    return new UnknownAction(deepLinkUri);
            }
        }
    }
}
