using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

/// <summary>
/// The client's clan service. Holds the clan as the server last described it with a
/// ClanDataEvent (Id 0: the player is in no clan) and sends the clan requests. Each ClanDataEvent
/// carries the whole clan: Users are all its members now, UsersChanged those that joined or
/// changed since the previous event, and a member missing from Users has left. A request that
/// changes the clan gets its ClanDataEvent before its response.
/// </summary>
public class ClanLogic
{
    private NetworkConnection _netConnection;
    public NetworkConnection NetworkConnection { get { return _netConnection; } }

    private List<ISubscription> _subscriptions = new List<ISubscription>();

    private ClanDataEvent _clanData = new ClanDataEvent { Users = new List<ClanMember>() };
    public ClanDataEvent ClanData { get { return _clanData; } }

    private ClanMember _me = new ClanMember { Data = new ClanMemberData() };

    /// <summary>
    /// The player's own entry: from Users, or, outside a clan, from UsersChanged (where the
    /// server sends the player's join requests); an empty entry until the server sends one.
    /// </summary>
    public ClanMember Me { get { return _me; } }

    private WeakEvent<ClanDataEvent> _clanChanged = new WeakEvent<ClanDataEvent>();

    /// <summary>
    /// Raised with ClanData after each ClanDataEvent while the player is in a clan.
    /// </summary>
    public event WeakEvent<ClanDataEvent>.EventDelegate OnClanChanged
    {
        add { _clanChanged.Add(value); }
        remove { _clanChanged.Remove(value); }
    }

    private WeakEvent<ClanMember> _clanMemberChanged = new WeakEvent<ClanMember>();

    /// <summary>
    /// Raised for each member of UsersChanged in the player's clan.
    /// </summary>
    public event WeakEvent<ClanMember>.EventDelegate OnClanMemberChanged
    {
        add { _clanMemberChanged.Add(value); }
        remove { _clanMemberChanged.Remove(value); }
    }

    private WeakEvent<ClanMember> _removedFromClan = new WeakEvent<ClanMember>();

    /// <summary>
    /// Raised for each member who left the player's clan, or once with an empty member (UserId
    /// 0) when the player is no longer in that clan.
    /// </summary>
    public event WeakEvent<ClanMember>.EventDelegate OnRemovedFromClan
    {
        add { _removedFromClan.Add(value); }
        remove { _removedFromClan.Remove(value); }
    }

    public ClanLogic(NetworkConnection netConnection)
    {
        _netConnection = netConnection;
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<ClanDataEvent>(OnEvent));
    }

    public void CreateClan(ClanSettings settings, Action onSuccess)
    {
        Send(new CreateClanRequest { Settings = settings }, onSuccess);
    }

    /// <summary>
    /// Joins an open clan.
    /// </summary>
    public void JoinClan(long clanId, Action onSuccess)
    {
        Send(new JoinClanRequest { ClanId = clanId }, onSuccess);
    }

    /// <summary>
    /// Asks a closed clan to take the player in; the request appears in Me.Data.JoinRequests.
    /// </summary>
    public void JoinClan(long clanId, string message, Action onSuccess)
    {
        Send(new JoinClanRequest { ClanId = clanId, Message = message }, onSuccess);
    }

    public void LeaveClan(Action onSuccess)
    {
        Send(new LeaveClanRequest(), onSuccess);
    }

    public void KickClanMember(long userId, Action onSuccess)
    {
        Send(new KickClanMemberRequest { UserId = userId }, onSuccess);
    }

    public void ChangeClanMemberRole(long userId, ClanRole role, Action onSuccess)
    {
        Send(new ChangeClanMemberRoleRequest { UserId = userId, Role = role }, onSuccess);
    }

    public void ChangeClanSettings(ClanSettings settings, Action onSuccess)
    {
        Send(new ChangeClanSettingsRequest { Settings = settings }, onSuccess);
    }

    /// <summary>
    /// Asks the clan for units; the request appears in Me.Data.DonateRequest.
    /// </summary>
    public void CreateUnitsRequest(string text, Action onSuccess)
    {
        Send(new RequestUnits { Text = text }, onSuccess);
    }

    public void DropDonatedUnits()
    {
        _netConnection.Protocol.ExecuteSharedOperation(new DropDonatedUnitsRequest());
    }

    public void FindClan(string name, Action<FindClanResponse> onResult)
    {
        _netConnection.Protocol.SendBsonOperation(new FindClanRequest { Name = name }, (response) =>
        {
            onResult(response.Extract<FindClanResponse>());
        });
    }

    /// <summary>
    /// onResult gets null when no clan has that id.
    /// </summary>
    public void GetClanInfo(long clanId, Action<ClanInfo> onResult)
    {
        _netConnection.Protocol.SendBsonOperation(new FindClanRequest { Id = clanId }, (response) =>
        {
            var clans = response.Extract<FindClanResponse>().Clans;
            onResult(clans != null ? clans.Find(x => x.Id == clanId) : null);
        });
    }

    public bool CanChangeClanSettings()
    {
        return Balance.CommonBalance.CanChangeClanSettings(Me.Data.Role);
    }

    public bool CanKickClanMember(ClanMember member)
    {
        return Balance.CommonBalance.CanKickClanMember(Me.Data.Role, member.Data.Role);
    }

    public bool CanChangeClanMemberRole(ClanMember member, ClanRole role)
    {
        return Balance.CommonBalance.CanChangeClanMemberRole(Me.Data.Role, member.Data.Role, role);
    }

    /// <summary>
    /// A new request for units is free DonateRequestCooldown after the last one started. Zero
    /// or less when it is free already.
    /// </summary>
    public Time GetTimeLeftToNextDonateRequest()
    {
        var request = Me.Data.DonateRequest;
        if (request == null)
            return Time.FromSeconds(0);
        return request.RequestStartTime + Balance.CommonBalance.DonateRequestCooldown - _netConnection.CurrentThinkTime;
    }

    private void Send<TRequest>(TRequest request, Action onSuccess) where TRequest : IOperation
    {
        _netConnection.Protocol.SendBsonOperation(request, (response) =>
        {
            response.Extract();
            onSuccess();
        });
    }

    private void OnEvent(ClanDataEvent clanData)
    {
        long myId = _netConnection.PublicProfile.Id;
        ClanDataEvent previous = _clanData;
        _clanData = clanData;

        _me = FindMember(clanData.Users, myId) ?? FindMember(clanData.UsersChanged, myId)
            ?? new ClanMember { UserId = myId, Data = new ClanMemberData() };

        if (previous.Id != 0)
        {
            if (clanData.Id != previous.Id)
            {
                _removedFromClan.Raise(new ClanMember());
            }
            else if (previous.Users != null)
            {
                foreach (var member in previous.Users)
                {
                    if (FindMember(clanData.Users, member.UserId) == null)
                        _removedFromClan.Raise(member);
                }
            }
        }

        if (clanData.Id != 0)
        {
            if (clanData.UsersChanged != null)
            {
                foreach (var member in clanData.UsersChanged)
                {
                    if (FindMember(clanData.Users, member.UserId) != null)
                        _clanMemberChanged.Raise(member);
                }
            }
            _clanChanged.Raise(clanData);
        }

        if (_netConnection.QuestExecutionContext != null)
            _netConnection.QuestExecutionContext.SetIsJoinedToClan(clanData.Id != 0);
    }

    private static ClanMember? FindMember(List<ClanMember> members, long userId)
    {
        if (members != null)
        {
            foreach (var member in members)
            {
                if (member.UserId == userId)
                    return member;
            }
        }
        return null;
    }
}
