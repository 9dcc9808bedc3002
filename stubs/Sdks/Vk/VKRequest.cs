// Stand-in for the playGenesis VK plugin: VKRequest, one VK API call and its answer.
using System;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public Error error;
    }
}
