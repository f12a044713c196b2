/// <summary>
/// Holds how something was closed, OK or Cancel, plus optional data; each static property returns a
/// new value with null data.
/// </summary>
public struct CloseActionArgs
{
    public enum Action
    {
        OK,
        Cancel,
    }

    public static CloseActionArgs OK { get { return new CloseActionArgs() { action = Action.OK, data = null }; } }
    public static CloseActionArgs Cancel { get { return new CloseActionArgs() { action = Action.Cancel, data = null }; } }

    public Action action;
    public object data;
}
