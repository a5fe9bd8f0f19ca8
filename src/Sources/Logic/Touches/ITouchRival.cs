/// <summary>
/// Contract with a single method, TouchDone, which takes no arguments and returns nothing.
/// </summary>
public interface ITouchRival
{
    void TouchDone();
}
