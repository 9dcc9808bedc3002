// Stand-in for the playGenesis VK plugin: VkApi, which never signs a user in.
using System;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    /// <summary>
    /// No VK service is reached. Login is answered with AccessDenied, Logout with LoggedOut, and
    /// every Call with an error, all at once, so the client's bridge takes its not-signed-in paths.
    /// </summary>
    public class VkApi : MonoBehaviour
    {
        private static VkApi _instance;

        public static VkApi VkApiInstance
        {
            get
            {
                // A scene object named VkApi would carry this component; without one, it is made here.
                if (_instance == null)
                    _instance = new GameObject("VkApi").AddComponent<VkApi>();
                return _instance;
            }
        }

        // Never signed in: the token's fields stay null.
        public static VKToken CurrentToken { get; } = new VKToken();

        public bool IsUserLoggedIn => false;

        // Never raised, since no user ever signs in; handlers are not kept.
        public event Action LoggedIn { add { } remove { } }

        public event Action LoggedOut;

        public event EventHandler<Error> AccessDenied;

        private void Awake()
        {
            _instance = this;
        }

        public void Login()
        {
            AccessDenied?.Invoke(this, new Error { error_msg = "VK is not available" });
        }

        public void Logout()
        {
            LoggedOut?.Invoke();
        }

        public void Call(VKRequest request)
        {
            request.response = null;
            request.error = new Error { error_msg = "VK is not available" };
            request.CallBackFunction?.Invoke(request);
        }
    }
}
