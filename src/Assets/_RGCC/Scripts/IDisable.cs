/// <summary>
/// Three-method contract: query, set and clear a disabled state.
/// </summary>
public interface IDisable {
    bool IsDisabled();
    void Disable();
    void Enable();
}
