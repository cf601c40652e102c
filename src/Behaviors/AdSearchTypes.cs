/*
 * Lists the two kinds of search target: users and groups.
 */
namespace ConfigMgrPortalInstaller.Behaviors
{

    public enum AdSearchTypes
    {
        User,
        Group
    }
}
