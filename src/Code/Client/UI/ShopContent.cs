/// <summary>
/// Interface of two methods: SetData with any arguments, and UpdateContent.
/// </summary>
public interface ShopContent
{
    void SetData(params object[] data);
    void UpdateContent();
}
