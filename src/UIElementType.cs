/// <summary>
/// The kind of a UIElement; the names match the type attribute of elements in the UI XML.
/// </summary>
public enum UIElementType
{
	Invalid,
	Label,
	Button,
	TextField,
	ScrollBar,
	Animation,
	Slider,
	Texture,
}
