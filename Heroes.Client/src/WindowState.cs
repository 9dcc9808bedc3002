/// <summary>
/// The life of a window: Idle (hidden), Appear (its Appear animation plays), Working (shown and
/// running), Disappear (its Disappear animation plays), then Idle again. Some windows call Working
/// Running, Work or Default, and Idle Stopped.
/// </summary>
public enum WindowState
{
    Idle,
    Appear,
    Working,
    Disappear,
    Running = Working,
    Work = Working,
    Default = Working,
    Stopped = Idle
}
