// Stand-in for the playGenesis VK plugin: VKToken, the signed-in user's access token.
namespace com.playGenesis.VkUnityPlugin
{
    public class VKToken
    {
        public string access_token;
        public string user_id;
    }
}
