/// <summary>
/// The lifecycle state of a Mode.
/// </summary>
public enum ModeState
{
	Created,
	Active,
	Suspended,
	Exitting,
}
