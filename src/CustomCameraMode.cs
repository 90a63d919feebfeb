/// <summary>
/// How the main camera behaves: fixed, orbiting (freely or within limits), aiming down the sight, or panning and zooming.
/// </summary>
public enum CustomCameraMode
{
	Static,
	Orbit,
	LimitedOrbit,
	AimDownSight,
	ZPanAndZoom,
}
