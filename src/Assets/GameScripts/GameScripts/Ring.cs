/// <summary>
/// Plain data that pairs an Attributes value with a description key string.
/// </summary>
public class RingModifier {
    public Attributes attribute;
    public string description_key;
}
