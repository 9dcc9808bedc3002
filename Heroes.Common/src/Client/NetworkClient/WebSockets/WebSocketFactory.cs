/*
 * WebSocketFactory is a global hook for creating IWebSocket instances. Init must supply the
 * creation function before any ClientWebSocketImpl is constructed, or Create throws; a later Init
 * replaces the function.
 */
using System;

namespace Heroes.Client.NetworkClient.WebSockets {
    public static class WebSocketFactory {
        private static Func<IWebSocket> createWebSocketFn;

        public static void Init(Func<IWebSocket> createFn) {
            createWebSocketFn = createFn;
        }

        public static IWebSocket Create() {
            if (createWebSocketFn == null)
                throw new Exception("WebsocketFactory is not initialized!");

            return createWebSocketFn();
        }
    }
}
