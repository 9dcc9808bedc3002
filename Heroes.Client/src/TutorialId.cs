/// <summary>
/// The tutorials TutorialManager keeps a "should show" flag for.
/// </summary>
public enum TutorialId
{
    Initial,
    ConquerArchers
}
