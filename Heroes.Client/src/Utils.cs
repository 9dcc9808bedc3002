using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Game;
using UnityEngine;
using UnityEngine.UI;
using Time = Heroes.Common.NetworkFramework.Time;

/// <summary>
/// The helpers the windows are built on. A child is named, not referenced: "child" is the first
/// object of that name among the descendants (depth first, in child order), and a null or empty
/// name means the object itself. A child that is not there is skipped without an error, so a
/// window can ask for parts that only some of its layouts have. The "Rec" forms act on every
/// descendant of that name.
/// </summary>
public static class Utils
{
    private const string UserInfoKey = "user_info";

    private static GameObject FindChild(GameObject obj, string child)
    {
        if (obj == null)
        {
            return null;
        }
        if (string.IsNullOrEmpty(child))
        {
            return obj;
        }
        Transform found = obj.transform.FindRec(child);
        return found != null ? found.gameObject : null;
    }

    /// <summary>
    /// Every descendant of the object (not the object itself) named child, depth first.
    /// </summary>
    private static List<GameObject> FindChildren(GameObject obj, string child)
    {
        var result = new List<GameObject>();
        if (obj != null)
        {
            CollectChildren(obj.transform, child, result);
        }
        return result;
    }

    private static void CollectChildren(Transform parent, string child, List<GameObject> result)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform t = parent.GetChild(i);
            if (child == null || t.name == child)
            {
                result.Add(t.gameObject);
            }
            CollectChildren(t, child, result);
        }
    }

    #region Visibility, texts and looks

    public static GameObject SetVisible(this GameObject obj, string child, bool visible = true)
    {
        return SetVisible(FindChild(obj, child), visible);
    }

    /// <summary>
    /// Returns the object, so a call can go on with HideSiblings.
    /// </summary>
    public static GameObject SetVisible(this GameObject obj, bool visible)
    {
        if (obj != null && obj.activeSelf != visible)
        {
            obj.SetActive(visible);
        }
        return obj;
    }

    public static GameObject SetVisible(this Component component, string child, bool visible)
    {
        return component != null ? SetVisible(component.gameObject, child, visible) : null;
    }

    public static void SetVisible(this Component component, bool visible)
    {
        if (component != null)
        {
            SetVisible(component.gameObject, visible);
        }
    }

    public static void SetVisibleRec(this GameObject obj, string child, bool visible)
    {
        foreach (GameObject found in FindChildren(obj, child))
        {
            SetVisible(found, visible);
        }
    }

    /// <summary>
    /// Hides the other children of the object's parent: of a set of alternative panels only
    /// this one stays shown.
    /// </summary>
    public static GameObject HideSiblings(this GameObject obj)
    {
        if (obj == null || obj.transform.parent == null)
        {
            return obj;
        }
        Transform parent = obj.transform.parent;
        for (int i = 0; i < parent.childCount; i++)
        {
            GameObject sibling = parent.GetChild(i).gameObject;
            if (sibling != obj)
            {
                SetVisible(sibling, false);
            }
        }
        return obj;
    }

    public static void SetText(this GameObject obj, string child, string text)
    {
        SetText(FindChild(obj, child), text, true);
    }

    /// <summary>
    /// Writes the text into the object's Text (or the text of its InputField). A LocalizedText on
    /// the object would write its text id over it at its next refresh, so it is removed unless
    /// resetTextId is false (LocalizedText itself writes through here).
    /// </summary>
    public static void SetText(this GameObject obj, string text, bool resetTextId = true)
    {
        if (obj == null)
        {
            return;
        }
        if (resetTextId)
        {
            LocalizedText localized = obj.GetComponent<LocalizedText>();
            if (localized != null)
            {
                UnityEngine.Object.DestroyImmediate(localized);
            }
        }
        Text textComponent = obj.GetComponent<Text>();
        if (textComponent != null)
        {
            textComponent.text = text;
            return;
        }
        InputField input = obj.GetComponent<InputField>();
        if (input != null)
        {
            input.text = text;
        }
    }

    /// <summary>
    /// Shows the localized text of the id and keeps showing it: the id stays on the object in a
    /// LocalizedText.
    /// </summary>
    public static void SetTextId(this GameObject obj, string child, string textId)
    {
        GameObject target = FindChild(obj, child);
        if (target != null)
        {
            target.RequireComponent<LocalizedText>().TextId = textId;
        }
    }

    public static Color GetColor(GameObject obj)
    {
        Graphic graphic = obj.GetComponent<Graphic>();
        if (graphic != null)
        {
            return graphic.color;
        }
        SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
        return sprite != null ? sprite.color : Color.white;
    }

    public static void SetColor(GameObject obj, Color color)
    {
        Graphic graphic = obj.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = color;
        }
        SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.color = color;
        }
    }

    public static bool SetSprite(this GameObject obj, string child, string spriteName, bool useResolutionFolder = true)
    {
        return SetSprite(FindChild(obj, child), spriteName, useResolutionFolder);
    }

    /// <summary>
    /// Puts the sprite of that name into the object's Image or SpriteRenderer. The sprite is looked
    /// for in the folder of the screen resolution first (MyTools.LoadResource) unless
    /// useResolutionFolder is false. Returns false, changing nothing, when there is no such sprite,
    /// so callers can fall back to another name.
    /// </summary>
    public static bool SetSprite(this GameObject obj, string spriteName)
    {
        return SetSprite(obj, spriteName, true);
    }

    private static bool SetSprite(GameObject obj, string spriteName, bool useResolutionFolder)
    {
        if (obj == null || string.IsNullOrEmpty(spriteName))
        {
            return false;
        }
        Sprite sprite = (useResolutionFolder ? MyTools.LoadResource(spriteName, typeof(Sprite)) : AssetLoader.LoadAsset(spriteName, typeof(Sprite))) as Sprite;
        if (sprite == null)
        {
            return false;
        }
        Image image = obj.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            return true;
        }
        SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
            return true;
        }
        return false;
    }

    public static void SetMaterial(this GameObject obj, string materialName)
    {
        SetMaterial(obj, AssetLoader.LoadAsset(materialName, typeof(Material)) as Material);
    }

    /// <summary>
    /// Null puts back the default material.
    /// </summary>
    public static void SetMaterial(this GameObject obj, Material material)
    {
        if (obj == null)
        {
            return;
        }
        Graphic graphic = obj.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.material = material;
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.sharedMaterial = material;
        }
    }

    public static void SetMaterial(this GameObject obj, string child, string materialName)
    {
        SetMaterial(FindChild(obj, child), materialName);
    }

    public static void SetMaterial(this GameObject obj, string child, Material material)
    {
        SetMaterial(FindChild(obj, child), material);
    }

    /// <summary>
    /// Fills the child's Image to the share (0 to 1) and returns the child.
    /// </summary>
    public static GameObject SetProgress(this GameObject obj, string child, float progress)
    {
        GameObject target = FindChild(obj, child);
        if (target != null)
        {
            Image image = target.GetComponent<Image>();
            if (image != null)
            {
                image.fillAmount = progress;
            }
        }
        return target;
    }

    #endregion

    #region Buttons and toggles

    /// <summary>
    /// Makes the action the one thing the child's button does: what was set before is replaced,
    /// so a window can apply its actions again on every refresh.
    /// </summary>
    /// <returns>the child, to keep for later changes</returns>
    public static GameObject ApplyClickAction(this GameObject obj, string child, Action action)
    {
        return ApplyClickAction(FindChild(obj, child), action);
    }

    public static GameObject ApplyClickAction(this GameObject obj, Action action)
    {
        if (obj == null)
        {
            return null;
        }
        Button button = obj.GetComponent<Button>();
        if (button == null)
        {
            Debug.LogWarning("ApplyClickAction: no Button on " + obj.name);
            return obj;
        }
        button.onClick.RemoveAllListeners();
        if (action != null)
        {
            button.onClick.AddListener(() => action());
        }
        return obj;
    }

    /// <summary>
    /// For a toggle: the action gets the new state whenever it changes, and with invokeNow also
    /// at once with the present state. (A parameterless "delegate { }" goes to the button form.)
    /// </summary>
    public static GameObject ApplyClickAction(this GameObject obj, string child, Action<bool> action, bool invokeNow = false)
    {
        return ApplyClickAction(FindChild(obj, child), action, invokeNow);
    }

    public static GameObject ApplyClickAction(this GameObject obj, Action<bool> action, bool invokeNow = false)
    {
        if (obj == null)
        {
            return null;
        }
        Toggle toggle = obj.GetComponent<Toggle>();
        if (toggle == null)
        {
            Debug.LogWarning("ApplyClickAction: no Toggle on " + obj.name);
            return obj;
        }
        toggle.onValueChanged.RemoveAllListeners();
        if (action != null)
        {
            toggle.onValueChanged.AddListener(isOn => action(isOn));
            if (invokeNow)
            {
                action(toggle.isOn);
            }
        }
        return obj;
    }

    public static void ApplyClickActionRec(this GameObject obj, string child, Action action)
    {
        foreach (GameObject found in FindChildren(obj, child))
        {
            ApplyClickAction(found, action);
        }
    }

    public static void SetInteractable(this GameObject obj, string child, bool interactable)
    {
        SetInteractable(FindChild(obj, child), interactable);
    }

    public static void SetInteractable(this GameObject obj, bool interactable)
    {
        if (obj == null)
        {
            return;
        }
        Selectable selectable = obj.GetComponent<Selectable>();
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }
    }

    public static void SetToggleActive(this GameObject obj, string child, bool isOn)
    {
        SetToggleActive(FindChild(obj, child), isOn);
    }

    public static void SetToggleActive(this GameObject obj, bool isOn)
    {
        if (obj == null)
        {
            return;
        }
        Toggle toggle = obj.GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.isOn = isOn;
        }
    }

    #endregion

    #region Items

    /// <summary>
    /// Shows the storage's first item and amount in the child's ItemSpendPanel (added when
    /// missing); with available given, the amount turns red when available holds less. With a
    /// parent window, a click on the panel shows the item's name in a tooltip over it.
    /// </summary>
    public static ItemSpendPanel SetItemStorage(this GameObject obj, string child, ItemStorage items, ItemStorage available = null, bool animated = false, Window parentDlg = null)
    {
        GameObject target = FindChild(obj, child);
        if (target == null)
        {
            return null;
        }
        ItemSpendPanel panel = target.RequireComponent<ItemSpendPanel>();
        panel.Animated = animated;
        panel.Available = available;
        panel.ToSpend = items;
        if (parentDlg != null && target.GetComponent<Button>() != null)
        {
            ApplyClickAction(target, () =>
            {
                foreach (var item in panel.ToSpend.Items)
                {
                    ToolTipWindow.Show(parentDlg, target.transform, GameEngine.Localization.GetTextForce(item.Key.GetName()));
                    break;
                }
            });
        }
        return panel;
    }

    /// <summary>
    /// A price button: shows the price against the profile's items, and a click runs the action
    /// once the player has enough (NotEnoughMoneyWindow offers to cover a shortfall). The price
    /// is read at the click, so it can be changed later through the returned panel's ToSpend.
    /// </summary>
    public static ItemSpendPanel ApplyItemSpendAction(this GameObject obj, string child, ItemStorage price, Action action)
    {
        ItemSpendPanel panel = SetItemStorage(obj, child, price, GameManager.NetworkConnection.PrivateProfile.Items);
        if (panel != null)
        {
            ApplyClickAction(panel.gameObject, () => NotEnoughMoneyWindow.ShowIfNeed(panel.ToSpend, action));
        }
        return panel;
    }

    #endregion

    #region Objects

    public static bool IsAlive(this UnityEngine.Object obj)
    {
        return obj != null;
    }

    /// <summary>
    /// A Transform stands for its game object, which is what the callers mean: a Transform itself
    /// can't be destroyed.
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj is Transform ? ((Transform)obj).gameObject : obj);
        }
    }

    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }

    public static UnityEngine.Object InstantiatePrefab(UnityEngine.Object prefab)
    {
        return prefab != null ? UnityEngine.Object.Instantiate(prefab) : null;
    }

    /// <summary>
    /// A shown copy of the child template (templates start hidden), placed beside it.
    /// </summary>
    public static GameObject Instantiate(this GameObject obj, string prefab)
    {
        GameObject template = FindChild(obj, prefab);
        if (template == null)
        {
            return null;
        }
        GameObject copy = UnityEngine.Object.Instantiate(template, template.transform.parent, false);
        copy.SetActive(true);
        return copy;
    }

    /// <summary>
    /// Fills the container with count copies of its template child and hands each to init with
    /// its index. The copies made by an earlier call are removed first, so the list can be filled
    /// again.
    /// </summary>
    public static void InstantiateFromPrefab(this GameObject obj, string container, string prefab, int count, Action<int, GameObject> init)
    {
        GameObject template = FindChild(FindChild(obj, container), prefab);
        if (template == null)
        {
            return;
        }
        Transform parent = template.transform.parent;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject old = parent.GetChild(i).gameObject;
            if (old.name == template.name + "(Clone)")
            {
                old.SetActive(false);
                Destroy(old);
            }
        }
        for (int i = 0; i < count; i++)
        {
            GameObject copy = UnityEngine.Object.Instantiate(template, parent, false);
            copy.SetActive(true);
            if (init != null)
            {
                init(i, copy);
            }
        }
    }

    /// <summary>
    /// One copy of the template per item of the storage, each showing its item and amount.
    /// </summary>
    public static void InstantiateFromPrefab(this GameObject obj, string container, string prefab, ItemStorage items)
    {
        var list = new List<KeyValuePair<Item, int>>();
        if (items != null)
        {
            foreach (var item in items.Items)
            {
                list.Add(item);
            }
        }
        InstantiateFromPrefab(obj, container, prefab, list.Count, (i, copy) =>
        {
            SetItemStorage(copy, null, new ItemStorage(list[i].Key, list[i].Value));
        });
    }

    public static T FindComponent<T>(GameObject obj, string child) where T : Component
    {
        GameObject target = FindChild(obj, child);
        return target != null ? target.GetComponent<T>() : null;
    }

    public static T FindComponentInParent<T>(GameObject obj) where T : Component
    {
        return obj.GetComponentInParentEx<T>();
    }

    public static List<T> FindComponents<T>(GameObject obj) where T : Component
    {
        return new List<T>(obj.GetComponentsInChildren<T>(true));
    }

    /// <summary>
    /// Runs the action on every descendant named child.
    /// </summary>
    public static void Process(this GameObject obj, string child, Action<GameObject> action)
    {
        foreach (GameObject found in FindChildren(obj, child))
        {
            action(found);
        }
    }

    /// <summary>
    /// Runs the action on every descendant.
    /// </summary>
    public static void Process(this GameObject obj, Action<GameObject> action)
    {
        foreach (GameObject found in FindChildren(obj, null))
        {
            action(found);
        }
    }

    public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
    {
        return RectTransformUtility.CalculateRelativeRectTransformBounds(root, child);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }

    #endregion

    #region Animations

    // A legacy Animation on the object plays the clip; otherwise the object's Animator clips play
    // through AnimationAutoLayers.

    public static void PlayAnimation(this GameObject obj, string animName)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            animation.Play(animName);
            return;
        }
        obj.RequireComponent<AnimationAutoLayers>().Play(animName);
    }

    public static void StopAnimation(this GameObject obj, string animName)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            animation.Stop(animName);
            return;
        }
        obj.RequireComponent<AnimationAutoLayers>().Stop(animName);
    }

    /// <summary>
    /// An empty name asks whether any animation plays.
    /// </summary>
    public static bool IsAnimationPlaying(this GameObject obj, string animName)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            return string.IsNullOrEmpty(animName) ? animation.isPlaying : animation.IsPlaying(animName);
        }
        return obj.RequireComponent<AnimationAutoLayers>().IsAnimationPlaying(animName);
    }

    public static void SetAnimationLoop(this GameObject obj, string animName, bool loop)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            if (animation[animName] != null)
            {
                animation[animName].wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
            }
            return;
        }
        obj.RequireComponent<AnimationAutoLayers>().SetLoop(animName, loop);
    }

    public static float GetAnimationTime(this GameObject obj, string animName)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            return animation[animName] != null ? animation[animName].time : 0f;
        }
        return obj.RequireComponent<AnimationAutoLayers>().GetAnimationTime(animName);
    }

    public static void SetAnimationTime(this GameObject obj, string animName, float time)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            if (animation[animName] != null)
            {
                animation[animName].time = time;
            }
            return;
        }
        obj.RequireComponent<AnimationAutoLayers>().SetAnimationTime(animName, time);
    }

    public static float GetAnimationLength(this GameObject obj, string animName)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            return animation[animName] != null ? animation[animName].length : 0f;
        }
        return obj.RequireComponent<AnimationAutoLayers>().GetAnimationLength(animName);
    }

    /// <summary>
    /// Makes the clip last length seconds: a legacy clip is played faster or slower.
    /// </summary>
    public static void SetAnimationLength(this GameObject obj, string animName, float length)
    {
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            AnimationState state = animation[animName];
            if (state != null && length > 0f && state.clip != null)
            {
                state.speed = state.clip.length / length;
            }
            return;
        }
        obj.RequireComponent<AnimationAutoLayers>().SetAnimationLength(animName, length);
    }

    /// <summary>
    /// Jumps the clip to its last frame.
    /// </summary>
    public static void SetAnimationTimeToEnd(this GameObject obj, string animName)
    {
        SetAnimationTime(obj, animName, GetAnimationLength(obj, animName));
    }

    #endregion

    #region Numbers and times

    /// <summary>
    /// Groups the digits by three with spaces: 1234567 gives "1 234 567", -1500 gives "-1 500".
    /// </summary>
    public static string FormatWithSpaces(this long value)
    {
        string digits = Math.Abs(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        var result = new System.Text.StringBuilder();
        for (int i = 0; i < digits.Length; i++)
        {
            if (i > 0 && (digits.Length - i) % 3 == 0)
            {
                result.Append(' ');
            }
            result.Append(digits[i]);
        }
        return value < 0 ? "-" + result : result.ToString();
    }

    public static string FormatWithSpaces(this int value)
    {
        return FormatWithSpaces((long)value);
    }

    /// <summary>
    /// "+5" for gains, "-5" for losses, "0" for none.
    /// </summary>
    public static string WithSign(int value)
    {
        return value > 0 ? "+" + value : value.ToString();
    }

    /// <summary>
    /// A time left, by its two largest units: "2d 05h", "1h 07m", "3m 09s", "45s".
    /// </summary>
    public static string FormatTime(this Time time)
    {
        int seconds = Math.Max(0, time.Seconds);
        int days = seconds / 86400;
        int hours = seconds / Time.SecondsInHour % 24;
        int minutes = seconds / 60 % 60;
        if (days > 0)
        {
            return string.Format("{0}d {1:00}h", days, hours);
        }
        if (hours > 0)
        {
            return string.Format("{0}h {1:00}m", hours, minutes);
        }
        if (minutes > 0)
        {
            return string.Format("{0}m {1:00}s", minutes, seconds % 60);
        }
        return seconds + "s";
    }

    /// <summary>
    /// A time gone by, by its largest unit only: "3d", "5h", "12m", "30s".
    /// </summary>
    public static string FormatElapsedTime(Time time)
    {
        int seconds = Math.Max(0, time.Seconds);
        if (seconds >= 86400)
        {
            return seconds / 86400 + "d";
        }
        if (seconds >= Time.SecondsInHour)
        {
            return seconds / Time.SecondsInHour + "h";
        }
        if (seconds >= 60)
        {
            return seconds / 60 + "m";
        }
        return seconds + "s";
    }

    /// <summary>
    /// Shows how long ago the time was, by the connection's clock, in the "past_message_time"
    /// text.
    /// </summary>
    public static void SetElapsedTime(NetworkConnection connection, GameObject obj, Time time)
    {
        string elapsed = FormatElapsedTime(connection.CurrentThinkTime - time);
        SetText(obj, GameEngine.Localization.GetTextForce("past_message_time").Replace("%value%", elapsed));
    }

    #endregion

    #region Application

    public static void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Keeps who the player is (id, name, game version) so a support mail can name them even when
    /// the connection is gone.
    /// </summary>
    public static void SaveUserInfo()
    {
        NetworkConnection connection = GameManager.NetworkConnection;
        string info = "version: " + Application.version;
        if (connection != null && connection.PublicProfile != null)
        {
            info += "\nplayer: " + connection.PublicProfile.Id + " " + connection.PublicProfile.PlayerName;
        }
        PlayerPrefs.SetString(UserInfoKey, info);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Opens a mail to support with the saved user info in its body.
    /// </summary>
    public static void SendEmail()
    {
        string address = GameEngine.Localization.GetTextForce("support_email");
        string subject = Uri.EscapeDataString(GameEngine.Localization.GetTextForce("support_email_subject"));
        string body = Uri.EscapeDataString(PlayerPrefs.GetString(UserInfoKey));
        Application.OpenURL("mailto:" + address + "?subject=" + subject + "&body=" + body);
    }

    #endregion
}
