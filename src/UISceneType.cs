/// <summary>
/// The kind of a UIScene; the names match the type attribute of scenes in the UI XML.
/// </summary>
public enum UISceneType
{
	Invalid,
	Normal,
	ScrollView,
	ImageSelect,
	PartList,
	DropDown,
	FilterScene,
	LoadScene,
	SaveScene,
}
