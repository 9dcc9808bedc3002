/// <summary>
/// The life of a window: Idle (hidden), Appear (its Appear animation plays), Working (shown and
/// running), Disappear (its Disappear animation plays), then Idle again.
/// </summary>
public enum WindowState
{
    Idle,
    Appear,
    Working,
    Disappear
}
