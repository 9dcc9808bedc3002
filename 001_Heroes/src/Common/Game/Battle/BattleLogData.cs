using System.Collections.Generic;
using Heroes.Common.Operations;
using Heroes.Common.Newtonsoft.Json;

namespace Heroes.Common.Game.Battle
{
  /// <summary>
  /// Everything the simulator broadcasts. It is resent in order to a player returning from AI
  /// control.
  /// </summary>
  public class BattleLogData
  {
    [Heroes.Common.Newtonsoft.Json.JsonProperty]
    public BattleParamsEvent BattleParamsEvent { get; set; }

    [Heroes.Common.Newtonsoft.Json.JsonProperty]
    public List<BattlePlayerJoinedEvent> PlayerJoinEvents { get; set; }

    [Heroes.Common.Newtonsoft.Json.JsonProperty]
    public BattleStartedEvent StartEvent { get; set; }
    [Heroes.Common.Newtonsoft.Json.JsonProperty]
    public List<BattleCmdBase> BattleCmds { get; set; }
    [Heroes.Common.Newtonsoft.Json.JsonProperty]
    public List<BattleCmdServerSideCmd> ServerSideCmds { get; set; }
  }
}
