/*
 * Names the services a player can authenticate through, each numbered.
 */
namespace Heroes.Common.Operations
{
    public enum AuthServiceProvider
    {
        Local = 0,
        Device = 1,
        CommonAccount = 2,
        GooglePlay = 3,
        VK = 4
    }
}
