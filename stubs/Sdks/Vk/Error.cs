// Stand-in for the playGenesis VK plugin: Error, a VK API error.
namespace com.playGenesis.VkUnityPlugin
{
    public class Error
    {
        public string error_msg;
    }
}
