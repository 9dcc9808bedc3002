/// <summary>
/// Turns an amount into the text an amount panel shows.
/// </summary>
public interface ICountToText
{
    string ToText(int count);
}
