/*
 * Shows a player's social profile (names, avatar, frame and invite button), filled in by callbacks
 * that arrive later. Each public Init resets the panel through the private Init. It then asks the
 * network for a player's basic info, asks the auth bridge for the current account, or takes a
 * SocialUserInfo directly; the first two reach the third through InitByVkUserId. Each callback
 * checks IsAlive first, because the panel may be destroyed before a reply arrives. LateUpdate
 * fetches the avatar image lazily, and only while the avatar overlaps its clipping parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialUserInfoPanel : MonoBehaviour {

    private SocialUserInfo _userInfo;

    private Image _avatar;

    private RectTransform _cullingParent;
    private bool _requestInProcess = false;

    private long _playerId = 0;

    private void Init() {

        _cullingParent = GetComponent<RectTransform>();
        // Climbs RectTransform parents to the nearest one with a RectMask2D, or to the topmost
        // RectTransform if none has one. UpdateAvatar treats that rectangle as the visible area.
        while (_cullingParent.parent != null && _cullingParent.parent.GetComponent<RectTransform>() != null) {
            _cullingParent = _cullingParent.parent.GetComponent<RectTransform>();
            if (_cullingParent.GetComponent<RectMask2D>() != null) {
                break;
            }
        }

        _avatar = Utils.FindComponent< UnityEngine.UI.Image >(gameObject, "AvatarImage");
        Utils.SetText(gameObject, "FirstNameText", "???");
        Utils.SetText(gameObject, "LastNameText", "???");
    }

    public long PlayerId {
        get {
            return _playerId;
        }
    }
    public SocialUserInfo SocialUserInfo {
        get {
            return _userInfo;
        }
    }

    public void Init(long playerId) {
        Init();

        _playerId = playerId;

        // For id 0 the avatar is hidden and no request is made.
        if (playerId == 0) {
            Utils.SetVisible(gameObject, "Avatar", false);
        } else {
            Utils.SetVisible(gameObject, "Avatar", true);
            Utils.SetVisible(gameObject, "FrameDefault", true);
            Utils.SetVisible(gameObject, "FrameVip", false);
            GameManager.NetworkConnection.RequestPlayerName(playerId, Heroes.Common.Operations.GetPlayerNameRequest.PlayerInfoLevel.Basic, (info) => {
                if (!this.IsAlive()) {
                    return;
                }
                // The VIP frame shows when VipDeactivationTime is later than
                // CurrentThinkTime.Seconds; for example, 1000 against 900 shows it and 900 against
                // 1000 shows the default frame.
                bool frame = (info.VipDeactivationTime > GameManager.NetworkConnection.CurrentThinkTime.Seconds);
                Utils.SetVisible(gameObject, "FrameDefault", !frame);
                Utils.SetVisible(gameObject, "FrameVip", frame);
                // A VkUserId of 0 leaves the names as placeholders.
                if (info.VkUserId != 0) {
                    InitByVkUserId(info.VkUserId);
                }
            });
        }
    }

    public void InitForCurrentAuth() {
        Init();
        _playerId = 0;

        GameEngine.AuthManager.Vk.Bridge.GetAccountInfo(delegate(AccountInfo info) {
            if (!this.IsAlive()) {
                return;
            }

            if (!string.IsNullOrEmpty(info.UserId)) {
                // An empty UserId skips the lookup; a non-numeric one makes Int64.Parse throw.
                InitByVkUserId(System.Int64.Parse(info.UserId));
            }
        });
    }

    private void InitByVkUserId(long vkUserId) {
        GameEngine.AuthManager.Vk.Bridge.GetUserInfo(vkUserId, delegate(SocialUserInfo userInfo) {
            if (!this.IsAlive()) {
                return;
            }
            
            Init(userInfo);
        });
    }

    public void Init(SocialUserInfo userInfo) {
        Init();

        _userInfo = userInfo;
        // Clearing the sprite makes UpdateAvatar restore the default avatar and request this
        // user's picture.
        if (_avatar != null) {
            _avatar.sprite = null;
        }
        if (userInfo != null) {
            Utils.SetText(gameObject, "FirstNameText", userInfo.FirstName);
            Utils.SetText(gameObject, "LastNameText", userInfo.LastName);
            Utils.SetVisible(gameObject, "InviteSentText", false);
            // After the invite callback, the sent notice is shown and the button hidden.
            Utils.ApplyClickAction(gameObject, "InviteButton", delegate() {
                GameEngine.AuthManager.Vk.Invite(userInfo.UserId, () => {
                    if (!this.IsAlive()) {
                        return;
                    }

                    Utils.SetVisible(gameObject, "InviteSentText", true);
                    Utils.SetVisible(gameObject, "InviteButton", false);
                });
            });
        }
    }

    private void RequestAvatar() {
        if (_userInfo != null) {
            // The flag stops LateUpdate from starting repeat downloads until the image arrives.
            _requestInProcess = true;
            GameManager.DownloadManager.DownloadImage(_userInfo.AvatarUrl, delegate(Texture2D image) {
                if (!this.IsAlive()) {
                    return;
                }

                // The sprite covers the whole downloaded texture, with its pivot at the centre.
                _avatar.sprite = Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), new Vector2(0.5f, 0.5f));
                _requestInProcess = false;
            });
        }
    }

    private void UpdateAvatar() {
        if (_avatar == null) {
            return;
        }

        // A missing sprite is replaced by the default avatar loaded through AssetLoader, which
        // also marks the avatar as still needing its picture.
        if (_avatar.sprite == null || _avatar.sprite.texture == null) {
            Texture2D sourceTexture = AssetLoader.LoadAsset<Texture2D>("avatar_default");
            _avatar.sprite = Sprite.Create(sourceTexture, new Rect(0f, 0f, sourceTexture.width, sourceTexture.height), new Vector2(0.5f, 0.5f));
        }

        // The texture name tells the placeholder from a downloaded picture. A download starts only
        // when none is pending and, if a culling parent exists, only when the avatar's bounds
        // overlap it, so entries scrolled out of view fetch nothing.
        if (_avatar.sprite.texture == null || _avatar.sprite.texture.name == "avatar_default") {
            if (!_requestInProcess) {

                if (_cullingParent != null) {
                    Bounds visibleBounds = Utils.CalculateRelativeRectTransformBounds(_cullingParent, _cullingParent);
                    Bounds childBounds = Utils.CalculateRelativeRectTransformBounds(_cullingParent, _avatar.rectTransform);
                    if (visibleBounds.Intersects(childBounds)) {
                        RequestAvatar();
                    }
                } else {
                    RequestAvatar();
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame, so the avatar request is retried until the avatar is visible and its
    /// picture has arrived.
    /// </summary>
    void LateUpdate() {
        UpdateAvatar();
    }
}
