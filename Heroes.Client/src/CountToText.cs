/// <summary>
/// Turns a count into display text through Utils.FormatWithSpaces; subclasses may override it.
/// </summary>
public class CountToText : ICountToText
{
    public CountToText()
    {
    }

    public virtual string ToText(int count)
    {
        return Utils.FormatWithSpaces(count);
    }
}
