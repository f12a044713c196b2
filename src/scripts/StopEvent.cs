/// <summary>
/// A one-way flag: Stop sets it, IsStopped reads it, and nothing clears it.
/// </summary>
public class StopEvent
{
    private bool stop;

    public StopEvent()
    {
    }

    public bool IsStopped
    {
        get
        {
            return stop;
        }
    }

    public void Stop()
    {
        stop = true;
    }
}
