/*
 * The serializable record of one battle, as kept by BattleSimulator: parameters, joined players,
 * the start event, player commands and server-generated commands in order.
 */
using System.Collections.Generic;
using Heroes.Common.Operations;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Battle
{
  public class BattleLogData
  {
    [Newtonsoft.Json.JsonProperty]
    public BattleParamsEvent BattleParamsEvent { get; set; }

    [Newtonsoft.Json.JsonProperty]
    public List<BattlePlayerJoinedEvent> PlayerJoinEvents { get; set; }

    [Newtonsoft.Json.JsonProperty]
    public BattleStartedEvent StartEvent { get; set; }
    [Newtonsoft.Json.JsonProperty]
    public List<BattleCmdBase> BattleCmds { get; set; }
    [Newtonsoft.Json.JsonProperty]
    public List<BattleCmdServerSideCmd> ServerSideCmds { get; set; }
  }
}
