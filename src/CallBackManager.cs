/// <summary>
/// Holds the callback type of the game events; EventManager keeps the registered callbacks of
/// each event name.
/// </summary>
public static class CallBackManager
{
    /// <summary>
    /// Called with the data that TriggerEvent passes (null, a building, a bool, an ID...).
    /// </summary>
    public delegate void CallBackDelegate(object data);
}
