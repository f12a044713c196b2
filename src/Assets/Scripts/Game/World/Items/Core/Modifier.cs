/// <summary>
/// Base for effects placed on a character: Apply succeeds only when the target holds no state
/// outside what GetSupportedStates returns (all states by default), and DeInit detaches the
/// modifier through the target's RemoveModifier.
/// </summary>
public class Modifier {
    
    public Character target;
    public bool blocking = false;

    public Modifier() { }

    public virtual void Init() { }

    public virtual bool Apply() {

        return IsSupported();
    }

    public virtual void DeInit() {

        target.RemoveModifier(this);
    }

    public bool IsSupported() {
        Character.State supported = GetSupportedStates();
        Character.State unsupported = Character.State.All & ~supported;
        return !target.IsAny(unsupported);
    }

    public virtual Character.State GetSupportedStates() {

        return Character.State.All;
    }

}
