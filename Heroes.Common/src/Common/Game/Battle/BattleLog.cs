/*
 * Keeps the current turn and move counters of a battle and builds text log lines. Each line is a
 * player id, a text id and a list of placeholder replacements.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle
{
  public class BattleLogLine
  {
    public long PlayerId { get; set; }
    public String TextId { get; set; }

    public List<KeyValuePair<string, String>> Replaces { get; private set; }

    public BattleLogLine()
    {
      Replaces = new List<KeyValuePair<string, string>>();
    }
  }

  public class BattleLog
  {
    public int CurrentTurnNumber;
    public int CurrentMoveNumber;

    public BattleLog ()
    {
    }

    public void LoadFrom (BattleLog log)
    {
      // Copies only the two counters.
      CurrentTurnNumber = log.CurrentTurnNumber;
      CurrentMoveNumber = log.CurrentMoveNumber;
    }

    public BattleLogLine Add (long playerId, String textId)
    {
      // Returns a new line with an empty Replaces list.
      return new BattleLogLine () { PlayerId = playerId, TextId = textId};
    }

  }
}
