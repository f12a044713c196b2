/*
 * Declares one member, Tick, which returns an IEnumerator for its caller to step through.
 */
using System.Collections;

public interface ITimedEvent
{
	IEnumerator Tick();
}
