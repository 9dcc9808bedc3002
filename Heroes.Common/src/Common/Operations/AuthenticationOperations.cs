/*
 * Defines the messages of the login path. A client request carries the version, provider and
 * credentials, and its response carries a queue position, addresses and a token. A request then
 * enters the game with that token, and server events deliver profiles, credentials or a shutdown
 * time. None of these types holds logic: each carries fields marked for JSON serialization and a
 * fixed Code that identifies it as an operation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle.BattleType;

namespace Heroes.Common.Operations
{
    public class AuthenticateRequest : IOperation
    {
        /// <summary>
        /// The base classes split these failures: an outdated client is a TempErrorException,
        /// expired auth data a FatalErrorException.
        /// </summary>
        public class ClientOutdatedException : TempErrorException { }
        public class AuthDataExpired : FatalErrorException { }

        /// <summary>
        /// Code 0 is the value OperationRequest.ToLog treats as authentication, so the payload
        /// holding Password is not written to the debug log.
        /// </summary>
        public int Code
        {
            get { return 0; }
        }

        [JsonProperty]
        public string ApplicationVersion { get; set; }
        
        [JsonProperty]
        public AuthServiceProvider AuthProvider { get; set; }           

        [JsonProperty]
        public string Username { get; set; }

        [JsonProperty]
        public string Password { get; set; }

        [JsonProperty] 
        public string Adid { get; set; }
    }

    public class AuthenticateResponse
    {
        [JsonProperty]
        public int QueuePosition { get; set; }

        [JsonProperty]
        public List<string> Addresses { get; set; }

        [JsonProperty]
        public string AuthToken { get; set; }
    }

    public class EnterTheGameRequest : IOperation
    {
        public class ClientBannedFromGameException : FatalErrorException
        {

        } 

        public int Code
        {
            get { return 1; }
        }

        [JsonProperty]
        public string AuthToken { get; set; }
        [JsonProperty]
        public string Lang { get; set; }
        [JsonProperty]
        public bool AttachToBattle { get; set; }
    }

    public class ShutdownEvent : IOperation
    {
        public int Code
        {
            get { return 500; }
        }

        [JsonProperty]
        public Time ShutdownTime { get; set; }
        [JsonProperty]
        public Time CurrentTime { get; set; }
    }

    public class AuthKeyEvent : IOperation
    {
        /// <summary>
        /// Code 9 matches the constant OperationEvent.ToLog skips, so these credentials stay out of
        /// the event log.
        /// </summary>
        public int Code
        {
            get { return 9; }
        }

        [JsonProperty]
        public string Username { get; set; }
        [JsonProperty]
        public string Password { get; set; }
    }

    public class EnterTheGameEvent : IOperation
    {
        public int Code
        {
            get { return 8; }
        }

        [JsonProperty]
        public PublicProfile PublicProfile { get; set; }
        [JsonProperty]
        public PrivateProfile PrivateProfile { get; set; }
        [JsonProperty]
        public Game.Battle.BattleType.BattleType ActiveBattle { get; set; }
    }
}
