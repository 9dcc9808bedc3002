/// <summary>
/// How a shown tutorial hint ends: Default waits for a click on the pointed object,
/// FinishOnAnyClick ends on a click anywhere, FinishOnAnyClickAndPassthroughToObj ends on a click
/// anywhere and passes the click on to the pointed object.
/// </summary>
public enum TutorClickType
{
    Default,
    FinishOnAnyClick,
    FinishOnAnyClickAndPassthroughToObj
}
