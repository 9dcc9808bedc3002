/*
 * Fetches ranking data from the server and caches each result for sixty seconds of connection
 * think time. Each Request method either hands the cached object straight to its callback, or
 * sends a BSON request, stores the reply with the current think time, sorts its entries by
 * descending score and then calls back. Battle logs are never cached.
 * InvalidateBattleLogsAndRatings sets every cache timestamp back to zero, so each cache counts as
 * expired once think time passes sixty seconds.
 */
using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Ratings;

public class CommonLogic
{
  private NetworkConnection _netConnection;

  private LeagueTable _myLeagueTable; // should not be used. Use RequestMyLeagueTable instead.
  /// <summary>
  /// Think time at which _myLeagueTable was last filled; each cache field below is paired with a
  /// timestamp like this one.
  /// </summary>
  private Time _myLeagueTableUpdateTime;

  private GetTopPlayersResponse _topPlayers; // should not be used. Use RequestTopPlayers instead.
  private Time _topPlayersUpdateTime;

  private GetTopClansResponse _topClans; // should not be used. Use RequestTopClans instead.
  private Time _topClansUpdateTime;

  private GetOnlineRatingResponse _onlineRating; // should not be used. Use RequestOnlineRating instead.
  private Time _onlineRatingUpdateTime;

  private GetOnlineRatingTopPlayersResponse _onlineRatingTopPlayers; // should not be used. Use RequestOnlineRatingTopPlayers instead.
  private Time _onlineRatingTopPlayersUpdateTime;

  /// <summary>
  /// Shared lifetime for all five caches, compared against NetworkConnection.CurrentThinkTime.
  /// </summary>
  private Time ExpirationTime = Time.FromSeconds(60);

  public CommonLogic(NetworkConnection netConnection)
  {
    _netConnection = netConnection;
  }

  public void RequestMyLeagueTable(Action<LeagueTable> onResult)
  {
    // The cache is fresh while the stored time plus sixty seconds is strictly greater than now:
    // for data fetched at 100 s, a call at 159 s gets the cache and a call at 160 s refetches.
    // Until the reply arrives, further calls also send requests.
    if (this._myLeagueTableUpdateTime + ExpirationTime > _netConnection.CurrentThinkTime)
    {
      // On a cache hit the callback runs synchronously, and it may receive null if the last reply
      // had no table.
      onResult(this._myLeagueTable);
      return;
    }

    _netConnection.Protocol.SendBsonOperation(new GetLeagueTableRequest(), delegate(OperationResponse response)
    {
      var leagueTableResponse = response.Extract<GetLeagueTableResponse>();
      this._myLeagueTable = leagueTableResponse.Table;
      // The timestamp is set even for a null table, so an empty result is also cached for the full
      // minute.
      this._myLeagueTableUpdateTime = _netConnection.CurrentThinkTime;
      if (this._myLeagueTable != null)
      {
        // The negated comparison sorts by descending score, so 5, 9, 7 becomes 9, 7, 5; the cached
        // list itself is reordered in place.
        this._myLeagueTable.Data.Sort((left, right) => left.Score.CompareTo(right.Score) * -1);
      }
      onResult(this._myLeagueTable);
    });
  }

  public void RequestTopPlayers(Action<GetTopPlayersResponse> onResult)
  {
    if (this._topPlayersUpdateTime + ExpirationTime > _netConnection.CurrentThinkTime)
    {
      onResult(this._topPlayers);
      return;
    }

    _netConnection.Protocol.SendBsonOperation(new GetTopPlayersRequest(), delegate(OperationResponse response)
    {
      var responseTopPlayers = response.Extract<GetTopPlayersResponse>();
      this._topPlayers = responseTopPlayers;
      this._topPlayersUpdateTime = _netConnection.CurrentThinkTime;
      this._topPlayers.Data.Sort((left, right) => left.Score.CompareTo(right.Score) * -1);
      onResult(this._topPlayers);
    });
  }

  public void RequestTopClans(Action<GetTopClansResponse> onResult)
  {
    if (this._topClansUpdateTime + ExpirationTime > _netConnection.CurrentThinkTime)
    {
      onResult(this._topClans);
      return;
    }

    _netConnection.Protocol.SendBsonOperation(new GetTopClansRequest(), delegate(OperationResponse response)
    {
      var responseClansList = response.Extract<GetTopClansResponse>();
      this._topClans = responseClansList;
      this._topClansUpdateTime = _netConnection.CurrentThinkTime;
      // Clans are ranked by the score in each entry's Summary, highest first.
      this._topClans.Data.Sort((left, right) => left.Summary.Score.CompareTo(right.Summary.Score) * -1);
      onResult(this._topClans);
    });
  }

  public void RequestOnlineRating(Action<GetOnlineRatingResponse> onResult)
  {
    if (this._onlineRatingUpdateTime + ExpirationTime > _netConnection.CurrentThinkTime)
    {
      onResult(this._onlineRating);
      return;
    }

    _netConnection.Protocol.SendBsonOperation(new GetOnlineRatingRequest(), delegate(OperationResponse response)
    {
      var onlineRating = response.Extract<GetOnlineRatingResponse>();
      this._onlineRating = onlineRating;
      this._onlineRatingUpdateTime = _netConnection.CurrentThinkTime;
      // A reply without Data is still cached and passed on unsorted.
      if (this._onlineRating.Data != null)
      {
        this._onlineRating.Data.Sort((left, right) => left.Score.CompareTo(right.Score) * -1);
      }
      onResult(this._onlineRating);
    });
  }

  public void RequestOnlineRatingTopPlayers(Action<GetOnlineRatingTopPlayersResponse> onResult)
  {
    if (this._onlineRatingTopPlayersUpdateTime + ExpirationTime > _netConnection.CurrentThinkTime)
    {
      onResult(this._onlineRatingTopPlayers);
      return;
    }

    _netConnection.Protocol.SendBsonOperation(new GetOnlineRatingTopPlayersRequest(), delegate(OperationResponse response)
    {
      var onlineRatingTopPlayers = response.Extract<GetOnlineRatingTopPlayersResponse>();
      _onlineRatingTopPlayers = onlineRatingTopPlayers;
      this._onlineRatingTopPlayersUpdateTime = _netConnection.CurrentThinkTime;
      this._onlineRatingTopPlayers.Data.Sort((left, right) => left.Score.CompareTo(right.Score) * -1);
      onResult(this._onlineRatingTopPlayers);
    });
  }

  /// <summary>
  /// Pages through battle logs by offset and count; every call goes to the server and nothing is
  /// stored.
  /// </summary>
  public void RequestBattleLogs(BattleLogListRequest.ListType listType, int offset, int count, Action<List<BattleLogEntry>> onResult)
  {
    _netConnection.Protocol.SendBsonOperation(new BattleLogListRequest { LogListType = listType, Offset = offset, Count = count }, delegate(OperationResponse response)
    {
      var responseBattleLogList = response.Extract<BattleLogListResponse>();
      onResult(responseBattleLogList.LogList);
    });
  }

  public void InvalidateBattleLogsAndRatings()
  {
    // Zero timestamps make each cache stale once think time reaches sixty seconds, so the next
    // Request call fetches again.
    _myLeagueTableUpdateTime = Time.FromSeconds(0);
    _topPlayersUpdateTime = Time.FromSeconds(0);
    _topClansUpdateTime = Time.FromSeconds(0);
    _onlineRatingUpdateTime = Time.FromSeconds(0);
    _onlineRatingTopPlayersUpdateTime = Time.FromSeconds(0);
  }
}
