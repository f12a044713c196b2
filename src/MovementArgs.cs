/// <summary>
/// When character is moving he passes this argument to CombatBehaviour.Cancel() method, so 
/// the behaviour can stop if the character moved.
/// </summary>
public class MovementArgs {
    public MovementArgs() {
        stop = false;
    }

    bool stop;
    public bool StopRequested {
        get { return stop; }
    }

    public void Stop() {
        stop = true;
    }
}
