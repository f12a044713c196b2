/// <summary>
/// Declares two same-shaped contracts: a Broken state and Break by hit kind, defaulting to Normal.
/// </summary>
public interface IBreakable
{
	bool Broken { get; }
	void Break(HitType type = HitType.Normal);
}

public interface IRuneBreakable
{
	bool Broken { get; }
	void Break(HitType type = HitType.Normal);
}
