/// <summary>
/// One value per Mode subclass; ModeManager.CreateMode switches over them, and the names go into logs and analytics.
/// </summary>
public enum ModeType
{
	MainMenu,
	MainerMenu,
	ModelViewer,
	Explode,
	PartSelect,
	PartInfo,
	BundleSelect,
	BundleInfo,
	AccessoriesManager,
	AccessoriesPartSelect,
	Paint,
	Statistics,
	VendorSelect,
	ModularPart,
	Animation,
	AimDownSight,
	Backpack,
	PhotoMode,
	NewPartsMode,
}
