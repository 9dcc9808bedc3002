namespace Heroes.Common.Operations
{
    /// <summary>
    /// The codes of the operations whose Code getters name them rather than give a number.
    /// </summary>
    public enum OperationCode
    {
        HireArmy = 10,
        CancelUpgrade = 13,
        ForceFinishContract = 14,
        CollectResources = 15,
        ActivateBoost = 16,
        StartUnitUpgradeRequest = 18,
        StartBattle = 27
    }

    /// <summary>
    /// The request codes by name, for the request log.
    /// </summary>
    public enum BsonOperationCode : short
    {
        AuthenticateRequest = 0,
        EnterTheGameRequest = 1,
        ExchangePremiumRequest = 2,
        CheatRequest = 3,
        InAppPurchaseRequest = 4,
        LinkProfileRequest = 5,
        ApplyTaskRequest = 6,
        HireArmyRequest = 10,
        TakeMapObjectRequest = 11,
        StartUpgradeRequest = 12,
        CancelContractRequest = 13,
        ForceFinishContractRequest = 14,
        CollectResourcesRequest = 15,
        ActivateBoostRequest = 16,
        StartUnitUpgradeRequest = 18,
        RestoreArmyRequest = 19,
        ExitFromBattleRequest = 20,
        BattleLogListRequest = 21,
        BattleLogDataRequest = 23,
        ResetDefenceNotificationRequest = 25,
        AttackPveMapPointRequest = 26,
        StartBattleRequest = 27,
        UnlinkProfileRequest = 28,
        BattleCmdBase = 30,
        ApplyBattleResultsRequest = 34,
        UpdatePushTokenRequest = 36,
        AcceptGiftRequest = 37,
        ValidateTextRequest = 38,
        SaleWasViewedRequest = 39,
        UpdateQuestStateRequest = 40,
        ShareBattleReplayRequest = 41,
        SkillLevelUpRequest = 45,
        ResetSkillsRequest = 46,
        FindEnemyRaidRequest = 50,
        CancelEnemyRaidRequest = 51,
        StartEnemyRaidBattleRequest = 52,
        ScoutRequest = 54,
        GetPlayerNameRequest = 60,
        ChangePlayerNameRequest = 61,
        GetLeagueTableRequest = 70,
        GetTopPlayersRequest = 71,
        GetTopClansRequest = 72,
        GetOnlineRatingRequest = 73,
        GetOnlineRatingTopPlayersRequest = 74,
        BuyShopItemRequest = 80,
        CreateClanRequest = 101,
        FindClanRequest = 102,
        JoinClanRequest = 103,
        LeaveClanRequest = 104,
        KickClanMemberRequest = 105,
        RequestUnits = 107,
        DonateUnits = 108,
        ReplyJoinRequest = 110,
        DropDonatedUnitsRequest = 111,
        SearchOnlineBattleRequest = 130,
        StopSearchOnlineBattleRequest = 131,
        AcceptEnemyRequest = 132,
        SetOnlineBattlesBetRequest = 134,
        SkipDailyQuestRequest = 150,
        SubscribeGamblingGameRequest = 171,
        UnsubscribeGamblingGameRequest = 172,
        PlayGamblingGameRequest = 173,
        GetLeaderboardRequest = 210,
        ListPlayersRequest = 1001,
        SwapPlayersRequest = 1002,
        GetPlayerInfoRequest = 1003,
        AddAuthRequest = 1004,
        BanPlayerRequest = 1005,
        AddGiftRequest = 1006
    }
}
