/*
 * Builds a scrollable filter panel in which each row pairs a tick box with a criterion picker and
 * a value picker, and turns the ticked rows back into part or bundle filters. CreateFromParts or
 * CreateFromBundles gathers criteria and their values from the items into the shared dropDowns
 * map, then lays out up to five rows, kept in dropDownInfos. getFilters or getBundleFilters later
 * reads the ticked rows. Load must run before any build, since rows copy size, style and position
 * from the templates it finds. ProcessEvent keeps each row's tick, criterion and value picker in
 * step, and locks the other pickers while one list is open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class FilterScene : UIScene
{
	/// <summary>
	/// One criterion: its internal name and its shown name, and the values offered for it. Once it
	/// has a row, it also holds that row's tick box, criterion picker and value picker, and enabled
	/// mirrors the tick.
	/// </summary>
	private class DropdownInformation
	{
		public UIButton checkbox = null;
		public UIDropDown dropDown_L = null;
		public UIDropDown dropDown_R = null;
		public bool enabled = false;
		public string name = string.Empty;
		public string displayName = string.Empty;
		public List<string> options = new List<string>();
	}
	
	/// <summary>
	/// Scene area in UI units relative to the screen centre, read from XML. CalculateBoundingBox
	/// and UISceneConsumesInput both convert it to pixels the same way.
	/// </summary>
	public Rect boundingBox = new Rect();
	/// <summary>
	/// Visible scroll area in pixels, placed at the origin because matrix supplies the screen
	/// offset.
	/// </summary>
	public Rect displayBoundingBox = new Rect();
	/// <summary>
	/// Full content extent handed to the scroll view, from CalculateViewBoundingBox.
	/// </summary>
	protected Rect viewBoundingBox = new Rect();
	public UIDropDown dropDownTemplate = null;
	
	/// <summary>
	/// At most this many rows are built. Criteria past the limit get no row, but they still appear
	/// in every criterion picker.
	/// </summary>
	private static int FILTER_DISPLAY_LIMIT = 5;
	/// <summary>
	/// Gap added under each row, so row n sits at n times (tick box height + this).
	/// </summary>
	private static float FILTER_DISPLAY_Y_SPACING = 0.04f;
	
	/// <summary>
	/// Rows in display order; only these are read by getFilters and updated by ProcessEvent.
	/// </summary>
	private List<DropdownInformation> dropDownInfos = new List<DropdownInformation>();
	/// <summary>
	/// Every criterion gathered so far, keyed by the text shown in the criterion picker. Only
	/// Unload clears it, so criteria and values from earlier builds remain in later ones.
	/// </summary>
	private Dictionary<string, DropdownInformation> dropDowns = new Dictionary<string, DropdownInformation>();
	
	protected Vector2 scrollPosition = Vector2.zero;
	protected Matrix4x4 matrix = new Matrix4x4();
	
	/// <summary>
	/// Hidden elements found by Load, used only as the source of row size, style and x position.
	/// </summary>
	private UIButton CheckboxTemplate = null;
	private UILabel FilterLabelTemplate = null;
	
	/// <summary>
	/// Returns one PartFilter per ticked row, in row order. The filter name is the internal name of
	/// the criterion whose key equals the picked criterion text, or null when none matches.
	/// CreateLeftDropDownParts compares that name with each row's name to restore the row on the
	/// next build.
	/// </summary>
	public List<PartFilter>	getFilters()
	{
		List<PartFilter> returns = new List<PartFilter>();
		foreach(DropdownInformation info in dropDownInfos)
		{
			if(info.enabled)
			{
				// leftName is the criterion picker's own name, not its shown value.
				string leftName = info.dropDown_L.name;
				string leftValue = info.dropDown_L.GetValue();
				string rightValue = info.dropDown_R.GetValue();
				string filterName = null;
				foreach(KeyValuePair<string, DropdownInformation> item in dropDowns)
				{
					if(item.Key == leftValue)
					{
						filterName = item.Value.name;
						break;
					}
				}
				returns.Add(new PartFilter(leftName, filterName, leftValue, rightValue));
			}
		}
		return returns;
	}
	
	/// <summary>
	/// Same as getFilters, but builds BundleFilter objects, which CreateLeftDropDownBundle reads
	/// back.
	/// </summary>
	public List<BundleFilter> getBundleFilters()
	{
		List<BundleFilter> returns = new List<BundleFilter>();
		foreach(DropdownInformation info in dropDownInfos)
		{
			if(info.enabled)
			{
				string leftName = info.dropDown_L.name;
				string leftValue = info.dropDown_L.GetValue();
				string rightValue = info.dropDown_R.GetValue();
				string filterName = null;
				foreach(KeyValuePair<string, DropdownInformation> item in dropDowns)
				{
					if(item.Key == leftValue)
					{
						filterName = item.Value.name;
						break;
					}
				}
				returns.Add(new BundleFilter(leftName, filterName, leftValue, rightValue));
			}
		}
		return returns;
	}
	
	public override void OnStart()
	{
		type = UISceneType.FilterScene;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Geometry is recomputed after base initialisation, and the scroll is reset so a reused
		// panel opens at its top.
		CalculateBoundingBox();
		
		scrollPosition = Vector2.zero;
	}
	
	/// <summary>
	/// Converts boundingBox to a screen position: x = bx * scaleX + halfScreenWidth, so a bx of 0
	/// lands on the screen centre. Width and height are scaled the same way. The position goes into
	/// matrix rather than into the rect, so the scroll view and everything inside it draw from (0,
	/// 0).
	/// </summary>
	public virtual void CalculateBoundingBox()
	{
		Vector3 position = Vector3.zero;
		position.x = ((boundingBox.x) * UIManager.scaleX) + UIManager.halfScreenWidth;
		position.y = ((boundingBox.y) * UIManager.scaleY) + UIManager.halfScreenHeight;
		float width = boundingBox.width * UIManager.scaleX;
		float height = boundingBox.height * UIManager.scaleY;
		displayBoundingBox = new Rect(0, 0, width, height);
		
		// The view extent is refreshed here too, since rows may have been added since the last
		// call.
		CalculateViewBoundingBox();
		
		matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
	}
	
	/// <summary>
	/// Takes the furthest right and bottom edge over all scene and temporary elements. The view
	/// starts at (0, 0), so content left of or above it adds nothing, and an empty scene gives a 0
	/// by 0 view. Example: elements ending at x 300 and 450 give a view width of 450.
	/// </summary>
	public virtual void CalculateViewBoundingBox()
	{
		float maxX = 0;
		float maxY = 0;
		foreach(SceneElementInformation item in elements)
		{
			if(item == null || item.element == null)
				continue;
			Rect bounds = item.element.displayBoundingBox;
			float x = bounds.x + bounds.width;
			if(x > maxX)
			{
				maxX = x;
			}
			float y = bounds.y + bounds.height;
			if(y > maxY)
			{
				maxY = y;
			}
		}
		
		foreach(UIElement item in temporaryElements)
		{
			if(item == null)
				continue;
			Rect bounds = item.displayBoundingBox;
			float x = bounds.x + bounds.width;
			if(x > maxX)
			{
				maxX = x;
			}
			float y = bounds.y + bounds.height;
			if(y > maxY)
			{
				maxY = y;
			}
		}
		
		viewBoundingBox = new Rect(0,0,maxX,maxY);
	}
	
	/// <summary>
	/// Keeps the scroll extent in step with each element added.
	/// </summary>
	protected override void OnElementAdded()
	{
		CalculateViewBoundingBox();
	}
	
	/// <summary>
	/// Frees the picker template and each row's two pickers, then forgets all rows and criteria, so
	/// the next build starts from an empty map.
	/// </summary>
	public override void Unload()
	{
		base.Unload();
		
		if(dropDownTemplate != null)
		{
			dropDownTemplate.Unload();
			dropDownTemplate = null;
		}
		
		foreach(DropdownInformation item in dropDownInfos)
		{
			if(item.dropDown_R != null)
			{
				item.dropDown_R.Unload();
			}
			if(item.dropDown_L != null)
			{
				item.dropDown_L.Unload();
			}
		}
		dropDownInfos.Clear();
		dropDowns.Clear();
	}
	
	public override void Load()
	{
		base.Load();
		
		// Row pickers copy this template's settings through CopyFrom, and Unload frees it.
		dropDownTemplate = (UIDropDown)UIManager.LoadScene("Filter_DropDown", false, false);
		dropDownTemplate.AllowSelectPassThru = true;
		
		scrollPosition = Vector2.zero;
		
		// Finds the label and tick box templates by name prefix. Every row builder reads them, so
		// this must run before CreateFromParts or CreateFromBundles.
		foreach(SceneElementInformation item in elements)
		{
			UIElement element = item.element;
			if(element.name.StartsWith("FilterPanel_FilterCategory01"))
			{
				FilterLabelTemplate = (UILabel)element;
				// Templates stay in elements but are hidden, so Display skips them.
				FilterLabelTemplate.hidden = true;
			}
			else if(element.name.StartsWith("FilterPanel_CheckBox"))
			{
				CheckboxTemplate = (UIButton)element;
				CheckboxTemplate.hidden = true;
			}
		}
	}
	
	/// <summary>
	/// Makes sure the fixed criteria exist: Select, Price Min, Price Max and Manufacturer, plus
	/// Length Min and Length Max for barrel and handguard parts or barrel nut bundles. Each value
	/// is added only if missing, so repeated calls over many items keep one copy of each, in
	/// first-added order. The part wins when both arguments are given.
	/// </summary>
	private void AddHardCodedMetadata(PartInformation partInfo, BundleInformation bundleInfo)
	{
		bool addLengthCriteria = false;
		
		// "Select" is the placeholder criterion. It gets no row of its own, and a row whose picker
		// shows it is treated as unticked.
		if(!dropDowns.ContainsKey("Select"))
		{
			dropDowns.Add("Select", new DropdownInformation());
			dropDowns["Select"].name = "Select";
			dropDowns["Select"].displayName = "Select";
		}
		if(!dropDowns["Select"].options.Contains("N / A"))
		{
			dropDowns["Select"].options.Add("N / A");
		}
		
		if(!dropDowns.ContainsKey("Price Min"))
		{
			dropDowns.Add("Price Min", new DropdownInformation());
			dropDowns["Price Min"].name = "Price Min";
			dropDowns["Price Min"].displayName = "Price Min";
		}
		if(!dropDowns["Price Min"].options.Contains("20.00"))
		{
			dropDowns["Price Min"].options.Add("20.00");
		}
		if(!dropDowns["Price Min"].options.Contains("50.00"))
		{
			dropDowns["Price Min"].options.Add("50.00");
		}
		if(!dropDowns["Price Min"].options.Contains("100.00"))
		{
			dropDowns["Price Min"].options.Add("100.00");
		}
		if(!dropDowns["Price Min"].options.Contains("250.00"))
		{
			dropDowns["Price Min"].options.Add("250.00");
		}
		if(!dropDowns["Price Min"].options.Contains("400.00"))
		{
			dropDowns["Price Min"].options.Add("400.00");
		}
		if(!dropDowns["Price Min"].options.Contains("700.00"))
		{
			dropDowns["Price Min"].options.Add("700.00");
		}
		if(!dropDowns["Price Min"].options.Contains("1000.00"))
		{
			dropDowns["Price Min"].options.Add("1000.00");
		}
		
		if(!dropDowns.ContainsKey("Price Max"))
		{
			dropDowns.Add("Price Max", new DropdownInformation());
			dropDowns["Price Max"].name = "Price Max";
			dropDowns["Price Max"].displayName = "Price Max";
		}
		if(!dropDowns["Price Max"].options.Contains("20.00"))
		{
			dropDowns["Price Max"].options.Add("20.00");
		}
		if(!dropDowns["Price Max"].options.Contains("50.00"))
		{
			dropDowns["Price Max"].options.Add("50.00");
		}
		if(!dropDowns["Price Max"].options.Contains("100.00"))
		{
			dropDowns["Price Max"].options.Add("100.00");
		}
		if(!dropDowns["Price Max"].options.Contains("250.00"))
		{
			dropDowns["Price Max"].options.Add("250.00");
		}
		if(!dropDowns["Price Max"].options.Contains("400.00"))
		{
			dropDowns["Price Max"].options.Add("400.00");
		}
		if(!dropDowns["Price Max"].options.Contains("700.00"))
		{
			dropDowns["Price Max"].options.Add("700.00");
		}
		if(!dropDowns["Price Max"].options.Contains("1000.00"))
		{
			dropDowns["Price Max"].options.Add("1000.00");
		}
		
		if(!dropDowns.ContainsKey("Manufacturer"))
		{
			dropDowns.Add("Manufacturer", new DropdownInformation());
			dropDowns["Manufacturer"].name = "Manufacturer";
			dropDowns["Manufacturer"].displayName = "Manufacturer";
		}
		// Manufacturer collects the maker name of each item seen, so its value picker lists every
		// maker in the list.
		if(partInfo != null)
		{
			if(!dropDowns["Manufacturer"].options.Contains(partInfo.manufacturer.name))
			{
				dropDowns["Manufacturer"].options.Add(partInfo.manufacturer.name);
			}
			if(partInfo.category.name == "Barrel" || 
				partInfo.category.name == "HandGuard" || 
				partInfo.category.name == "HandGuardMono")
			{
				addLengthCriteria = true;
			}
		}
		else if(bundleInfo != null)
		{
			if(!dropDowns["Manufacturer"].options.Contains(bundleInfo.manufacturer.name))
			{
				dropDowns["Manufacturer"].options.Add(bundleInfo.manufacturer.name);
			}
			if(bundleInfo.category.name == "Bundle_BarrelNut")
			{
				addLengthCriteria = true;
			}
		}
		
		// Once added, the length criteria stay in dropDowns for later builds, even if no later
		// item needs them.
		if(addLengthCriteria)
		{
			if(!dropDowns.ContainsKey("Length Min"))
			{
				dropDowns.Add("Length Min", new DropdownInformation());
				dropDowns["Length Min"].name = "Length Min";
				dropDowns["Length Min"].displayName = "Length Min";
			}
			if(!dropDowns["Length Min"].options.Contains("5"))
			{
				dropDowns["Length Min"].options.Add("5");
			}
			if(!dropDowns["Length Min"].options.Contains("8"))
			{
				dropDowns["Length Min"].options.Add("8");
			}
			if(!dropDowns["Length Min"].options.Contains("10.5"))
			{
				dropDowns["Length Min"].options.Add("10.5");
			}
			if(!dropDowns["Length Min"].options.Contains("12"))
			{
				dropDowns["Length Min"].options.Add("12");
			}
			if(!dropDowns["Length Min"].options.Contains("14.5"))
			{
				dropDowns["Length Min"].options.Add("14.5");
			}
			if(!dropDowns["Length Min"].options.Contains("16"))
			{
				dropDowns["Length Min"].options.Add("16");
			}
			if(!dropDowns["Length Min"].options.Contains("18"))
			{
				dropDowns["Length Min"].options.Add("18");
			}
			if(!dropDowns["Length Min"].options.Contains("20"))
			{
				dropDowns["Length Min"].options.Add("20");
			}
			if(!dropDowns["Length Min"].options.Contains("24"))
			{
				dropDowns["Length Min"].options.Add("24");
			}
			
			if(!dropDowns.ContainsKey("Length Max"))
			{
				dropDowns.Add("Length Max", new DropdownInformation());
				dropDowns["Length Max"].name = "Length Max";
				dropDowns["Length Max"].displayName = "Length Max";
			}
			if(!dropDowns["Length Max"].options.Contains("5"))
			{
				dropDowns["Length Max"].options.Add("5");
			}
			if(!dropDowns["Length Max"].options.Contains("8"))
			{
				dropDowns["Length Max"].options.Add("8");
			}
			if(!dropDowns["Length Max"].options.Contains("10.5"))
			{
				dropDowns["Length Max"].options.Add("10.5");
			}
			if(!dropDowns["Length Max"].options.Contains("12"))
			{
				dropDowns["Length Max"].options.Add("12");
			}
			if(!dropDowns["Length Max"].options.Contains("14.5"))
			{
				dropDowns["Length Max"].options.Add("14.5");
			}
			if(!dropDowns["Length Max"].options.Contains("16"))
			{
				dropDowns["Length Max"].options.Add("16");
			}
			if(!dropDowns["Length Max"].options.Contains("18"))
			{
				dropDowns["Length Max"].options.Add("18");
			}
			if(!dropDowns["Length Max"].options.Contains("20"))
			{
				dropDowns["Length Max"].options.Add("20");
			}
			if(!dropDowns["Length Max"].options.Contains("24"))
			{
				dropDowns["Length Max"].options.Add("24");
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the rows for a list of bundles. Temporary elements and rows are cleared first, so
	/// old checkboxes and pickers are not left drawn next to the new ones.
	/// </summary>
	public void CreateFromBundles(List<BundleInformation> bundles, List<BundleFilter> currentFilters)
	{
		ClearTemporaryElements();
		dropDownInfos.Clear();
		
		// Loaded here as CreateFromParts does, since it is unloaded again below.
		UIManager.LoadScene("Filter_DropDown", false, false);
		
		int totalAdded = 0;
		float currentYPos = 0;
		
		foreach(BundleInformation bundle in bundles)
		{
			AddHardCodedMetadata(null, bundle);
			
			// Criteria are keyed by display name, so metadata that share a display name merge into
			// one entry whose name is the last metadata name written. A negative displayOrder or a
			// missing value adds nothing.
			foreach(CategoryMetadata metadata in bundle.category.relevantMetadata)
			{
				if(metadata.displayOrder < 0)
					continue;
				string metaValue = bundle.GetMetadataValue(metadata.name);
				if(metaValue == null)
					continue;
				if(!dropDowns.ContainsKey(metadata.displayName))
				{
					dropDowns.Add(metadata.displayName, new DropdownInformation());
				}
				dropDowns[metadata.displayName].name = metadata.name;
				dropDowns[metadata.displayName].displayName = metadata.displayName;
				if(!dropDowns[metadata.displayName].options.Contains(metaValue))
				{
					dropDowns[metadata.displayName].options.Add(metaValue);
				}
			}
		}
		
		//now display based on dropDowns dictionary
		foreach(KeyValuePair<string, DropdownInformation> info in dropDowns)
		{
			if(info.Value.name == "Select")
				continue;
			
			// The tick box copies the template's box and style, then moves down to this row. Its
			// press raises Toggle with its own name, which ProcessEvent matches against
			// info.checkbox.name.
			UIButton checkbox = (UIButton)UIElement.Create(UIElementType.Button, null);
			checkbox.name = info.Value.name + "Checkbox";
			checkbox.boundingBox = CheckboxTemplate.boundingBox;
			checkbox.style = CheckboxTemplate.style;
			checkbox.anchor = UIManager.FindAnchor("Center");
			checkbox.boundingBox.y = currentYPos;
			checkbox.dynamicText = true;
			checkbox.SetDynamicText(string.Empty);
			checkbox.pressEvents.Add(new UIEvent("Toggle", checkbox.name));
			checkbox.CalculateBoundingBox();
			checkbox.scene = this;
			info.Value.checkbox = checkbox;
			// Rows start unticked; the criterion picker builder ticks the row again if a current
			// filter names this criterion.
			info.Value.enabled = false;
			
			AddTemporaryElement(checkbox);
			
			CreateLeftDropDownBundle(dropDowns, info.Value, info.Key, currentYPos, currentFilters);
			
			dropDownInfos.Add(info.Value);
			
			// Example: a template height of 0.05 gives rows at y 0, 0.09, 0.18 and so on.
			currentYPos += (CheckboxTemplate.boundingBox.height + FILTER_DISPLAY_Y_SPACING);
			
			// The pre-increment counts this row, so the loop stops after exactly
			// FILTER_DISPLAY_LIMIT rows.
			if(++totalAdded >= FILTER_DISPLAY_LIMIT)
			{
				break;
			}
		}
		// Geometry is recomputed last, so the view covers the new rows.
		UIManager.UnloadScene("Filter_DropDown");
		CalculateBoundingBox();
	}
	
	/// <summary>
	/// Same build as CreateFromBundles, for parts. Here the loaded picker scene also gets select
	/// pass-through before it is unloaded again at the end.
	/// </summary>
	public void CreateFromParts(List<PartInformation> parts, List<PartFilter> currentFilters)
	{
		ClearTemporaryElements();
		dropDownInfos.Clear();
		
		UIDropDown curDrop = (UIDropDown)UIManager.LoadScene("Filter_DropDown", false, false);
		curDrop.AllowSelectPassThru = true;
		
		int totalAdded = 0;
		float currentYPos = 0;
		
		foreach(PartInformation part in parts)
		{
			AddHardCodedMetadata(part, null);
			
			// As for bundles, criteria are keyed by display name, and values are stored once each.
			foreach(CategoryMetadata metadata in part.category.relevantMetadata)
			{
				if(metadata.displayOrder < 0)
					continue;
				string metaValue = part.GetMetadataValue(metadata.name);
				if(metaValue == null)
					continue;
				if(!dropDowns.ContainsKey(metadata.displayName))
				{
					dropDowns.Add(metadata.displayName, new DropdownInformation());
				}
				dropDowns[metadata.displayName].name = metadata.name;
				dropDowns[metadata.displayName].displayName = metadata.displayName;
				if(!dropDowns[metadata.displayName].options.Contains(metaValue))
				{
					dropDowns[metadata.displayName].options.Add(metaValue);
				}
			}
		}
		
		//now display based on dropDowns dictionary
		foreach(KeyValuePair<string, DropdownInformation> info in dropDowns)
		{
			if(info.Value.name == "Select")
				continue;
			
			UIButton checkbox = (UIButton)UIElement.Create(UIElementType.Button, null);
			checkbox.name = info.Value.name + "Checkbox";
			checkbox.boundingBox = CheckboxTemplate.boundingBox;
			checkbox.style = CheckboxTemplate.style;
			checkbox.anchor = UIManager.FindAnchor("Center");
			checkbox.boundingBox.y = currentYPos;
			checkbox.dynamicText = true;
			checkbox.SetDynamicText(string.Empty);
			checkbox.pressEvents.Add(new UIEvent("Toggle", checkbox.name));
			checkbox.CalculateBoundingBox();
			checkbox.scene = this;
			info.Value.checkbox = checkbox;
			info.Value.enabled = false;
			
			AddTemporaryElement(checkbox);
			
			CreateLeftDropDownParts(dropDowns, info.Value, info.Key, currentYPos, currentFilters);
			
			dropDownInfos.Add(info.Value);
			
			currentYPos += (CheckboxTemplate.boundingBox.height + FILTER_DISPLAY_Y_SPACING);
			
			if(++totalAdded >= FILTER_DISPLAY_LIMIT)
			{
				break;
			}
		}
		UIManager.UnloadScene("Filter_DropDown");
		CalculateBoundingBox();
	}
	
	/// <summary>
	/// Builds a row's criterion picker, listing every key in dropDowns, "Select" included. If a
	/// current filter's filterName equals this row's name, the picker shows that filter's display
	/// field and the row is ticked; with several matches, the last wins. The value picker is then
	/// built from the options of the criterion now shown.
	/// </summary>
	private void CreateLeftDropDownParts(Dictionary<string, DropdownInformation> dropDowns, DropdownInformation _info, string name, float currentYPos, List<PartFilter> currentFilters)
	{
		// The starting rect is replaced by the template's box below.
		UIDropDown leftDropDown = (UIDropDown)UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		leftDropDown.CopyFrom(dropDownTemplate);
		leftDropDown.AllowSelectPassThru = true;
		foreach(KeyValuePair<string, DropdownInformation> info in dropDowns)
		{
			leftDropDown.AddSelection(info.Key, false);
			Debug.Log("Name " + info.Key);
		}
		// The criterion picker takes the label template's x. Its y adds the scene's own offset
		// because Display draws the pickers before the scroll view, not inside it as it does the
		// tick boxes.
		leftDropDown.boundingBox = dropDownTemplate.boundingBox;
		leftDropDown.boundingBox.x = FilterLabelTemplate.boundingBox.x;
		leftDropDown.boundingBox.y = currentYPos;
		leftDropDown.boundingBox.y += boundingBox.y;
		
		leftDropDown.CalculateBoundingBox();
		
		_info.dropDown_L = leftDropDown;
		
		foreach(PartFilter filter in currentFilters)
		{
			if(_info.name == filter.filterName)
			{
				leftDropDown.ProcessEvent("SetInitialValue", filter.filterDisplayField, null);
				_info.enabled = true;
				_info.checkbox.SetDynamicText("X");
			}
		}
		
		DropdownInformation selectedInfo = null;
		
		// Matched by key, not by row name, so the value list follows whatever the picker shows.
		foreach(KeyValuePair<string, DropdownInformation> item in dropDowns)
		{
			if(item.Key == leftDropDown.GetValue())
			{
				selectedInfo = item.Value;
				break;
			}
		}
		
		CreateRightDropDownParts(selectedInfo, _info, name + "_R", currentYPos, currentFilters);
	}
	
	/// <summary>
	/// Builds the value picker from _options, at the template's x and at the row's y plus the scene
	/// offset. A matching current filter preselects its first value, filterValues[0]. The picker is
	/// stored on _info last.
	/// </summary>
	private void CreateRightDropDownParts(DropdownInformation _options, DropdownInformation _info, string name, float currentYPos, List<PartFilter> currentFilters)
	{
		UIDropDown rightDropDown = (UIDropDown)UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		rightDropDown.CopyFrom(dropDownTemplate);
		rightDropDown.AllowSelectPassThru = true;
		foreach(string option in _options.options)
		{
			rightDropDown.AddSelection(option, false);
			Debug.Log("Option " + option);
		}
		rightDropDown.boundingBox = dropDownTemplate.boundingBox;
		rightDropDown.boundingBox.y = currentYPos;
		rightDropDown.boundingBox.y += boundingBox.y;
		
		rightDropDown.CalculateBoundingBox();
		
		foreach(PartFilter filter in currentFilters)
		{
			if(_info.name == filter.filterName)
			{
				rightDropDown.ProcessEvent("SetInitialValue", filter.filterValues[0], null);
			}
		}
		
		_info.dropDown_R = rightDropDown;
	}
	
	//call with DropdownInformation that is expecting a new right drop down value
	private void UpdateRightDropDownParts(DropdownInformation _startInfo)
	{
		// Old options are cleared, then refilled from the criterion whose key equals the criterion
		// picker's value. The first non-empty option becomes the shown value: options "20.00" and
		// "50.00" show "20.00", and a criterion with no options passes null.
		_startInfo.dropDown_R.ClearTemporaryElements();
		
		DropdownInformation selectedInfo = null;
		
		foreach(KeyValuePair<string, DropdownInformation> item in dropDowns)
		{
			if(item.Key == _startInfo.dropDown_L.GetValue())
			{
				selectedInfo = item.Value;
			}
		}
		
		string firstValue = null;
		
		foreach(string option in selectedInfo.options)
		{
			_startInfo.dropDown_R.AddSelection(option, false);
			if(string.IsNullOrEmpty(firstValue))
			{
				firstValue = option;
			}
			Debug.Log("Option " + option);
		}
		_startInfo.dropDown_R.ProcessEvent("SetInitialValue", firstValue, null);
	}
	
	/// <summary>
	/// Bundle counterpart of CreateLeftDropDownParts, restoring rows from BundleFilter objects.
	/// </summary>
	private void CreateLeftDropDownBundle(Dictionary<string, DropdownInformation> dropDowns, DropdownInformation _info, string name, float currentYPos, List<BundleFilter> currentFilters)
	{
		UIDropDown leftDropDown = (UIDropDown)UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		leftDropDown.CopyFrom(dropDownTemplate);
		leftDropDown.AllowSelectPassThru = true;
		foreach(KeyValuePair<string, DropdownInformation> info in dropDowns)
		{
			leftDropDown.AddSelection(info.Key, false);
			Debug.Log("Name " + info.Key);
		}
		leftDropDown.boundingBox = dropDownTemplate.boundingBox;
		leftDropDown.boundingBox.x = FilterLabelTemplate.boundingBox.x;
		leftDropDown.boundingBox.y = currentYPos;
		leftDropDown.boundingBox.y += boundingBox.y;
		
		leftDropDown.CalculateBoundingBox();
		
		_info.dropDown_L = leftDropDown;
		
		foreach(BundleFilter filter in currentFilters)
		{
			if(_info.name == filter.filterName)
			{
				leftDropDown.ProcessEvent("SetInitialValue", filter.filterDisplayField, null);
				_info.enabled = true;
				_info.checkbox.SetDynamicText("X");
			}
		}
		
		DropdownInformation selectedInfo = null;
		
		foreach(KeyValuePair<string, DropdownInformation> item in dropDowns)
		{
			if(item.Key == leftDropDown.GetValue())
			{
				selectedInfo = item.Value;
				break;
			}
		}
		
		CreateRightDropDownBundle(selectedInfo, _info, name + "_R", currentYPos, currentFilters);
	}
	
	/// <summary>
	/// Bundle counterpart of CreateRightDropDownParts; a matching filter preselects its single
	/// filterValue.
	/// </summary>
	private void CreateRightDropDownBundle(DropdownInformation _options, DropdownInformation _info, string name, float currentYPos, List<BundleFilter> currentFilters)
	{
		UIDropDown rightDropDown = (UIDropDown)UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		rightDropDown.CopyFrom(dropDownTemplate);
		rightDropDown.AllowSelectPassThru = true;
		foreach(string option in _options.options)
		{
			rightDropDown.AddSelection(option, false);
			Debug.Log("Option " + option);
		}
		rightDropDown.boundingBox = dropDownTemplate.boundingBox;
		rightDropDown.boundingBox.y = currentYPos;
		rightDropDown.boundingBox.y += boundingBox.y;
		
		rightDropDown.CalculateBoundingBox();
		
		foreach(BundleFilter filter in currentFilters)
		{
			if(_info.name == filter.filterName)
			{
				rightDropDown.ProcessEvent("SetInitialValue", filter.filterValue, null);
			}
		}
		
		_info.dropDown_R = rightDropDown;
	}
	
	/// <summary>
	/// Row events carry the picker or tick box name in _value; every other event goes to the base
	/// scene.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[FilterScene] ProcessEvent: " + _event + " Data:" + _value);
		switch(_event)
		{
			// A criterion pick arrives with the criterion picker's name. Choosing "Select" unticks
			// the row and any other criterion ticks it. Either way, the value picker is refilled
			// for the new criterion.
			case "DropdownSelectionChanged":
				
				foreach(DropdownInformation info in dropDownInfos)
				{
					if(info.dropDown_L.name == _value)
					{
						if(info.dropDown_L.GetValue() == "Select")
						{
							info.enabled = false;
							info.checkbox.SetDynamicText(string.Empty);
							UpdateRightDropDownParts(info);
						}
						else
						{
							info.enabled = true;
							info.checkbox.SetDynamicText("X");
							UpdateRightDropDownParts(info);
						}
					}
				}
				return true;
			// A list has closed, so every other picker gets its input back.
			case "Select":
				
				foreach(DropdownInformation info in dropDownInfos)
				{
					if(info.dropDown_L != null && info.dropDown_L.name != _value)
					{
						info.dropDown_L.ForceDisableInput = false;
					}
					if(info.dropDown_R != null && info.dropDown_R.name != _value)
					{
						info.dropDown_R.ForceDisableInput = false;
					}
				}
				return true;
			// Reads whether the named picker is now open; if no picker has that name, expanded
			// stays false. Every other picker is then locked while the list is open and unlocked
			// once it closes, so only the open list takes input.
			case "Expand":
				bool expanded = false;
				
			    foreach(DropdownInformation info in dropDownInfos)
			    {
					if(info.dropDown_L != null && info.dropDown_L.name == _value)
					{
						expanded = info.dropDown_L.IsExpanded();
					}
					if(info.dropDown_R != null && info.dropDown_R.name == _value)
					{
						expanded = info.dropDown_R.IsExpanded();
					}
			    }
				
				foreach(DropdownInformation info in dropDownInfos)
				{
					if(info.dropDown_L != null && info.dropDown_L.name != _value)
					{
						if(expanded)
							info.dropDown_L.ForceDisableInput = true;
						else
							info.dropDown_L.ForceDisableInput = false;
					}
					if(info.dropDown_R != null && info.dropDown_R.name != _value)
					{
						if(expanded)
							info.dropDown_R.ForceDisableInput = true;
						else
							info.dropDown_R.ForceDisableInput = false;
					}
				}
				return true;
			// Any checkbox press first re-enables all pickers, which releases the lock set by
			// "Expand". Unticking also resets the criterion to "Select" and refills the value
			// picker, so a disabled row never keeps an old value. A row whose criterion is still
			// "Select" stays unticked, as choosing "Select" unticks it.
			case "Toggle":
				
				foreach(DropdownInformation info in dropDownInfos)
				{
					if(info.dropDown_L != null)
					{
						info.dropDown_L.ForceDisableInput = false;
					}
					if(info.dropDown_R != null)
					{
						info.dropDown_R.ForceDisableInput = false;
					}
					
					if(info.checkbox.name == _value)
					{
						// Example: a ticked row becomes unticked; an unticked row showing "Price
						// Min" becomes ticked; an unticked row showing "Select" stays unticked.
						info.enabled = !info.enabled && info.dropDown_L.GetValue() != "Select";
						if(info.enabled)
						{
							info.checkbox.SetDynamicText("X");
						}
						else
						{
							info.checkbox.SetDynamicText(string.Empty);
							info.dropDown_L.ProcessEvent("SetInitialValue", "Select", null);
							UpdateRightDropDownParts(info);
						}
					}
				}
				return true;
		}
		return base.ProcessEvent(_event, _value, _value2);
	}
	
	/// <summary>
	/// Tests _position against the same screen rect that CalculateBoundingBox builds; points inside
	/// it are claimed by this scene.
	/// </summary>
	public override bool UISceneConsumesInput(Vector2 _position)
	{
		float left = ((boundingBox.x) * UIManager.scaleX) + UIManager.halfScreenWidth;
		float top = ((boundingBox.y) * UIManager.scaleY) + UIManager.halfScreenHeight;
		float width = boundingBox.width * UIManager.scaleX;
		float height = boundingBox.height * UIManager.scaleY;
		return new Rect(left, top, width, height).Contains(_position);
	}
		
	public override void Display(bool _allowInput)
	{
		if(hidden)
			return;

		// Pickers draw first and in reverse row order, so the first row is drawn last and appears
		// over the rows below it.
		for (int i = dropDownInfos.Count - 1; i >= 0; i--) 
		{	
			if (dropDownInfos [i].dropDown_L != null) 
			{			
				dropDownInfos [i].dropDown_L.Display (_allowInput);
			}

			if (dropDownInfos [i].dropDown_R != null) 
			{	
				dropDownInfos [i].dropDown_R.Display (_allowInput);
			}
		}
		

		// The matrix moves the scroll view to the scene's screen position. Without input, the
		// returned scroll position is dropped, so the view cannot scroll.
		GUI.matrix = matrix;
		if(_allowInput)
			scrollPosition = GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
		else
			GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
		
		// Scene elements and tick boxes are drawn inside the scroll view, in its coordinates.
		foreach(SceneElementInformation item in elements)
		{
			if(item.element.hidden)
					continue;
			item.element.Display(false, _allowInput);
		}
		
		
		
		foreach(UIElement item in temporaryElements)
		{
			if(item.hidden)
					continue;
			item.Display(false, _allowInput);
		}
		
		GUI.EndScrollView();
	}
	
	/// <summary>
	/// After the base load, takes boundingBox from the first BoundingBox child that holds a rect
	/// and ignores the rest. Returns false only when the base load fails.
	/// </summary>
	public override bool LoadFromXml(XmlNode _node)
	{
		if(!base.LoadFromXml(_node))
		{
			return false;
		}
		
		foreach(XmlNode child in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(child, "BoundingBox"))
				continue;
			if(!XML.NodeContainsRect(child))
				continue;
			boundingBox = XML.GetRectFromNode(child);
			break;
		}
		
		return true;
	}
	
}
