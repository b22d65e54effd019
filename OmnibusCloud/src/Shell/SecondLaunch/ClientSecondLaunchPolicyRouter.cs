/*
 * Decides what a newly started process does based on whether another instance already runs. A
 * first instance continues normally, and a duplicate gets an exit action plus a message matching
 * its intent.
 */
namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal static class ClientSecondLaunchPolicyRouter
{
    public static ClientSecondLaunchPolicyDecision Resolve(
        bool isDuplicateInstance,
        ClientSecondLaunchIntent intent)
    {
        // A first instance keeps its intent but gets no actions and an empty message, so startup
        // continues.
        if (!isDuplicateInstance)
        {
            return new ClientSecondLaunchPolicyDecision
            {
                IsDuplicateInstance = false,
                Intent = intent,
                Message = string.Empty
            };
        }

        // A duplicate always gets the single action "process.exit". OpenSettings and
        // OpenControllers each get their own message. Every other intent, including None, gets the
        // general message.
        var decision = new ClientSecondLaunchPolicyDecision
        {
            IsDuplicateInstance = true,
            Intent = intent,
            ShellActions =
            [
                "process.exit"
            ],
            Message = intent switch
            {
                ClientSecondLaunchIntent.OpenSettings => "Requested ObneFen.Cloud Client settings from existing instance.",
                ClientSecondLaunchIntent.OpenControllers => "Requested ObneFen.Cloud Client controllers from existing instance.",
                _ => "Requested ObneFen.Cloud Client user interface from existing instance."
            }
        };

        return decision;
    }
}
