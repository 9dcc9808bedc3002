// Game server stand-in: the logins (which login enters which profile: linked and unlinked by the
// player, added and swapped by an admin), the bans, the gifts, and the admin connection the server
// list's AdminAddress names (the same listener, path /admin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Operations.Admin;
using WebSocketSharp;

namespace Heroes.GameServer
{
    /// <summary>
    /// An admin's connection: every request is an admin operation.
    /// </summary>
    public class AdminSession : Session
    {
        private readonly GameServer _server;

        public AdminSession(GameServer server) : base(server)
        {
            _server = server;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            var request = BsonHelper.FromBson(new MemoryStream(e.RawData), null) as OperationRequest;
            if (request != null)
                _server.HandleAdmin(this, request);
        }
    }

    public partial class GameServer
    {
        public const string AdminPath = "/admin";

        /// <summary>
        /// The passwords of the logins that keep one (common accounts, logins an admin added).
        /// </summary>
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();

        public string AdminAddress { get { return "ws://127.0.0.1:" + Port + AdminPath; } }

        /// <summary>
        /// The server list the client reads (ServerList), naming this server as "local".
        /// </summary>
        public NetworkServerListAssetData ServerList
        {
            get
            {
                var server = new NetworkServer { MasterAddresses = new List<string> { Address }, AdminAddress = AdminAddress };
                return new NetworkServerListAssetData { Servers = new Dictionary<string, NetworkServer> { { "local", server } } };
            }
        }

        public void HandleAdmin(Session session, OperationRequest request)
        {
            lock (_lock)
            {
                try
                {
                    object op = request.Data != null ? BsonHelper.FromBson(new MemoryStream(request.Data), null) : null;
                    session.SendResponse(request.PacketSequenceNumber, AnswerAdmin(op));
                }
                catch (Exception e)
                {
                    log.Error("admin request " + request.OperationCode + " failed: " + e);
                    session.SendError(request.PacketSequenceNumber, e.Message);
                }
            }
        }

        private object AnswerAdmin(object op)
        {
            if (op is ListPlayersRequest)
            {
                var list = (ListPlayersRequest)op;
                string text = list.RequestString ?? "";
                var found = list.RequestType == ListPlayersRequest.RequestStringType.Id
                    ? _players.Where(p => p.Public.Id.ToString() == text)
                    : _players.Where(p => p.Public.PlayerName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                return new ListPlayersResponse
                {
                    Players = found.Select(p => new ListPlayersResponse.PlayerData { Id = p.Public.Id, Name = p.Public.PlayerName, IsOnline = p.Public.IsOnline }).ToList()
                };
            }
            if (op is GetPlayerInfoRequest)
            {
                var player = AdminTarget(((GetPlayerInfoRequest)op).PlayerId);
                return new Heroes.Common.Operations.Admin.GetPlayerInfoResponse
                {
                    AuthDatas = Logins(player).Select(l => new Heroes.Common.Operations.Admin.GetPlayerInfoResponse.AuthData { AuthProvider = l.Key, Username = l.Value }).ToList(),
                    BannedFromChatUntil = Time.FromSeconds(player.Public.BannedFromChatUntil),
                    BannedFromGameUntil = player.BannedFromGameUntil
                };
            }
            if (op is AddAuthRequest)
            {
                var add = (AddAuthRequest)op;
                var player = AdminTarget(add.PlayerId);
                string login = Login(add.AuthProvider, add.Username);
                if (_accounts.ContainsKey(login))
                    throw new Exception("the login is taken");
                _accounts.Add(login, player);
                _passwords[login] = add.Password ?? "";
            }
            else if (op is BanPlayerRequest)
            {
                var ban = (BanPlayerRequest)op;
                var player = AdminTarget(ban.PlayerId);
                player.Public.BannedFromChatUntil = ban.BannedFromChatUntil.Seconds;
                player.BannedFromGameUntil = ban.BannedFromGameUntil;
                if (IsBanned(player))
                    SignOut(player);
            }
            else if (op is SwapPlayersRequest)
            {
                // The two players' logins trade places: each login enters the other profile.
                var swap = (SwapPlayersRequest)op;
                var first = AdminTarget(swap.PlayerId1);
                var second = AdminTarget(swap.PlayerId2);
                foreach (var pair in _accounts.ToList())
                {
                    if (pair.Value == first || pair.Value == second)
                        _accounts[pair.Key] = pair.Value == first ? second : first;
                }
                SignOut(first);
                SignOut(second);
            }
            else if (op is AddGiftRequest)
            {
                var add = (AddGiftRequest)op;
                var player = AdminTarget(add.PlayerId);
                if (add.Gift == null || add.Gift.Items == null)
                    throw new Exception("a gift needs its items");
                if (add.Gift.CreationTime.Seconds == 0)
                    add.Gift.CreationTime = Time.Now;
                player.SendTask(new ApplyProfileDataEvent { Gifts = new List<Gift> { add.Gift } });
            }
            else
                throw new Exception("not an admin request: " + (op != null ? op.GetType().Name : "none"));
            return null;
        }

        private Player AdminTarget(long id)
        {
            var player = _players.Find(p => p.Public.Id == id);
            if (player == null)
                throw new Exception("no player " + id);
            return player;
        }

        private static string Login(AuthServiceProvider provider, string username)
        {
            // As Authenticate keys the accounts.
            return provider + ":" + username;
        }

        private IEnumerable<KeyValuePair<AuthServiceProvider, string>> Logins(Player player)
        {
            foreach (var pair in _accounts.Where(a => a.Value == player))
            {
                int colon = pair.Key.IndexOf(':');
                yield return new KeyValuePair<AuthServiceProvider, string>(
                    (AuthServiceProvider)Enum.Parse(typeof(AuthServiceProvider), pair.Key.Substring(0, colon)), pair.Key.Substring(colon + 1));
            }
        }

        /// <summary>
        /// The player's common account, made at the first sign-in: the client keeps it and signs
        /// in with it from then on.
        /// </summary>
        private AuthKeyEvent AuthKey(Player player)
        {
            var key = Logins(player).Where(l => l.Key == AuthServiceProvider.CommonAccount).Select(l => l.Value).FirstOrDefault();
            if (key == null)
            {
                key = Guid.NewGuid().ToString("N");
                _accounts.Add(Login(AuthServiceProvider.CommonAccount, key), player);
                _passwords[Login(AuthServiceProvider.CommonAccount, key)] = Guid.NewGuid().ToString("N");
            }
            return new AuthKeyEvent { Username = key, Password = _passwords[Login(AuthServiceProvider.CommonAccount, key)] };
        }

        private static bool IsBanned(Player player)
        {
            return player.BannedFromGameUntil > Time.Now;
        }

        /// <summary>
        /// Closes the player's game connection; the client signs in again.
        /// </summary>
        private void SignOut(Player player)
        {
            if (player.Session != null)
                player.Session.Close();
        }

        /// <summary>
        /// The provider's login (its token) enters this profile from now on; a login that enters
        /// another profile needs the player to switch to it.
        /// </summary>
        private LinkProfileResponse Link(Player player, LinkProfileRequest request)
        {
            Refuse(string.IsNullOrEmpty(request.AuthToken));
            string login = Login(request.AuthServiceProvider, request.AuthToken);
            Player owner;
            if (_accounts.TryGetValue(login, out owner) && owner != player)
                return new LinkProfileResponse { LinkResult = LinkProfileResponse.Result.NEED_PROFILE_SWITCH };
            _accounts[login] = player;
            return new LinkProfileResponse { LinkResult = LinkProfileResponse.Result.SUCCESS };
        }

        /// <summary>
        /// The provider's logins no longer enter the profile; a profile keeps at least one login.
        /// </summary>
        private void Unlink(Player player, AuthServiceProvider provider)
        {
            var logins = Logins(player).ToList();
            var linked = logins.Where(l => l.Key == provider).ToList();
            Refuse(linked.Count == logins.Count);
            foreach (var login in linked)
                _accounts.Remove(Login(login.Key, login.Value));
        }
    }
}
