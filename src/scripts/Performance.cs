/// <summary>
/// Offers a Start call taking a name and a parameterless Stop; neither keeps state.
/// </summary>
public class Performance {
	public Performance() {
	}
	
	public void Start(string name) {
		
	}
	
	public void Stop() {
		
	}
}
