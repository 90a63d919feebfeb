/*
 * Turns each user action into an analytics report: every public method hands Report an action name
 * and its details as alternating key and value arguments, using the Name helpers to reduce parts
 * and bundles to display names. Report either writes an "action" property and the details into the
 * caller's open transaction, or, when none is given, creates a transaction, begins it, writes the
 * details and ends it within the same call. Each one-off transaction takes its id from the
 * Mode.UniqueTransactionId counter, which Report advances.
 */
using UnityEngine;

/// <summary>
/// Reports each user action to Splyt. An action made inside a mode's transaction is added to it as
/// properties; with a null transaction (every mode but Paint) the action is sent as a transaction
/// of its own that begins and ends at once. Null arguments are reported as null.
/// </summary>
public static class SplytUtils
{
	#region Application
	/// <summary>
	/// These application events take no transaction argument, so each one always becomes its own
	/// one-off transaction.
	/// </summary>
	public static void Init()									{ Report(null, "Init"); }
	public static void InitConfirmation()						{ Report(null, "InitConfirmation"); }
	public static void FinishedLoading()						{ Report(null, "FinishedLoading"); }
	/// <summary>
	/// The float is passed as an object, so the property value is the number itself and not a
	/// string.
	/// </summary>
	public static void LogFPS(float _fps)						{ Report(null, "LogFPS", "fps", _fps); }
	public static void DisplayDownloadScene()					{ Report(null, "DisplayDownloadScene"); }
	#endregion
	
	#region Parts and Bundles
	public static void SetCategory(Splyt.Transaction _transaction, string _category)
	{
		Report(_transaction, "SetCategory", "category", _category);
	}
	public static void SetSelectedPart(Splyt.Transaction _transaction, PartInformation _part)
	{
		// Name gives null for a null part, so a missing selection is reported rather than
		// throwing.
		Report(_transaction, "SetSelectedPart", "part", Name(_part));
	}
	public static void AttachSelectedPart(Splyt.Transaction _transaction, PartInformation _part)
	{
		Report(_transaction, "AttachSelectedPart", "part", Name(_part));
	}
	public static void DiscardSelectedPart(Splyt.Transaction _transaction, PartInformation _part)
	{
		Report(_transaction, "DiscardSelectedPart", "part", Name(_part));
	}
	public static void PartInfo(Splyt.Transaction _transaction, PartInformation _part)
	{
		Report(_transaction, "PartInfo", "part", Name(_part));
	}
	public static void SetSelectedBundle(Splyt.Transaction _transaction, BundleInformation _bundle)
	{
		Report(_transaction, "SetSelectedBundle", "bundle", Name(_bundle));
	}
	public static void AttachSelectedBundle(Splyt.Transaction _transaction, BundleInformation _bundle)
	{
		Report(_transaction, "AttachSelectedBundle", "bundle", Name(_bundle));
	}
	public static void DiscardSelectedBundle(Splyt.Transaction _transaction, BundleInformation _bundle)
	{
		Report(_transaction, "DiscardSelectedBundle", "bundle", Name(_bundle));
	}
	public static void BundleInfo(Splyt.Transaction _transaction, BundleInformation _bundle)
	{
		Report(_transaction, "BundleInfo", "bundle", Name(_bundle));
	}
	/// <summary>
	/// Reported by the part's partInfo display name; null when either the part or its partInfo is
	/// null.
	/// </summary>
	public static void AnimatePart(Splyt.Transaction _transaction, GunModelPart _part)
	{
		Report(_transaction, "AnimatePart", "part", Name(_part));
	}
	public static void SetVendor(Splyt.Transaction _transaction, Manufacturer _vendor)
	{
		// A null vendor is sent as a null value, not skipped.
		Report(_transaction, "SetVendor", "vendor", _vendor != null ? _vendor.name : null);
	}
	public static void SelectedVendor(Splyt.Transaction _transaction, Manufacturer _vendor)
	{
		Report(_transaction, "SelectedVendor", "vendor", _vendor != null ? _vendor.name : null);
	}
	#endregion
	
	#region Paint
	public static void ColorPart(Splyt.Transaction _transaction, GunModelPart _part, ColorSwatch _swatch)
	{
		// Two pairs, part then color, so Report receives four property entries.
		Report(_transaction, "ColorPart", "part", Name(_part), "color", _swatch != null ? _swatch.name : null);
	}
	public static void CamoPart(Splyt.Transaction _transaction, GunModelPart _part, CamoSwatch _swatch)
	{
		Report(_transaction, "CamoPart", "part", Name(_part), "camo", _swatch != null ? _swatch.name : null);
	}
	public static void ApplyAllColor(Splyt.Transaction _transaction, ColorSwatch _swatch)
	{
		Report(_transaction, "ApplyAllColor", "color", _swatch != null ? _swatch.name : null);
	}
	public static void ApplyAllCamo(Splyt.Transaction _transaction, CamoSwatch _swatch)
	{
		Report(_transaction, "ApplyAllCamo", "camo", _swatch != null ? _swatch.name : null);
	}
	public static void SelectColor(Splyt.Transaction _transaction, ColorSwatch _swatch)
	{
		Report(_transaction, "SelectColor", "color", _swatch != null ? _swatch.name : null);
	}
	public static void SelectCamo(Splyt.Transaction _transaction, CamoSwatch _swatch)
	{
		Report(_transaction, "SelectCamo", "camo", _swatch != null ? _swatch.name : null);
	}
	#endregion
	
	#region Photo Mode
	public static void PhotoModeButton(Splyt.Transaction _transaction, string _buttonEvent)
	{
		Report(_transaction, "PhotoModeButton", "button", _buttonEvent);
	}
	public static void PhotoModeBackgroundChanged(Splyt.Transaction _transaction, string _background)
	{
		Report(_transaction, "PhotoModeBackgroundChanged", "background", _background);
	}
	public static void PhotoModePresetChanged(Splyt.Transaction _transaction, string _preset)
	{
		Report(_transaction, "PhotoModePresetChanged", "preset", _preset);
	}
	public static void PhotoModeFilterChanged(Splyt.Transaction _transaction, string _fxName, string _fxValues)
	{
		Report(_transaction, "PhotoModeFilterChanged", "filter", _fxName, "values", _fxValues);
	}
	public static void PhotoModePictureTaken(Splyt.Transaction _transaction, string _aspect, string _preset, string _background)
	{
		// Three pairs: aspect, preset and background, in that order.
		Report(_transaction, "PhotoModePictureTaken", "aspect", _aspect, "preset", _preset, "background", _background);
	}
	#endregion
	
	#region Saving, Sharing and Links
	public static void SavedGun(int _slotIndex)					{ Report(null, "SavedGun", "slot", _slotIndex); }
	public static void SharedGun(bool _viaFacebook)				{ Report(null, "SharedGun", "facebook", _viaFacebook); }
	
	/// <summary>
	/// _isHeroPart stays an int, so the property is a number, not a bool.
	/// </summary>
	public static void BuyPart(string _name, string _category, string _manufacturer, string _msrp, int _isHeroPart)
	{
		Report(null, "BuyPart", "part", _name, "category", _category, "manufacturer", _manufacturer, "msrp", _msrp, "heroPart", _isHeroPart);
	}
	public static void LaunchDealerLink(string _name, string _category, string _manufacturer, string _price, string _url, string _dealerName)
	{
		// Six pairs, twelve entries, all sent as strings.
		Report(null, "LaunchDealerLink", "part", _name, "category", _category, "manufacturer", _manufacturer, "price", _price, "url", _url, "dealer", _dealerName);
	}
	/// <summary>
	/// Link events never join a mode's transaction.
	/// </summary>
	public static void LaunchAdLink(string _adName, string _url)	{ Report(null, "LaunchAdLink", "ad", _adName, "url", _url); }
	public static void ServeAdLink(string _adName, string _url)	{ Report(null, "ServeAdLink", "ad", _adName, "url", _url); }
	public static void LaunchURL(string _url, string _type)		{ Report(null, "LaunchURL", "url", _url, "type", _type); }
	#endregion
	
	private static string Name(PartInformation _part)		{ return _part != null ? _part.displayName : null; }
	private static string Name(BundleInformation _bundle)	{ return _bundle != null ? _bundle.displayName : null; }
	/// <summary>
	/// Chains to the PartInformation overload, so both null checks apply.
	/// </summary>
	private static string Name(GunModelPart _part)			{ return _part != null ? Name(_part.partInfo) : null; }
	
	/// <summary>
	/// _properties are key, value pairs. A null transaction gets a one-off transaction named after
	/// the action.
	/// </summary>
	private static void Report(Splyt.Transaction _transaction, string _action, params object[] _properties)
	{
		// The argument is kept separate so the final check can tell a caller's transaction from a
		// one-off one.
		Splyt.Transaction transaction = _transaction;
		if (transaction == null)
		{
			// Post-increment: with the counter at 5, this transaction gets id "5" and the next
			// one-off gets "6". The transaction is named after the action, so no "action" property
			// is needed.
			transaction = Splyt.Instrumentation.Transaction(_action, (Mode.UniqueTransactionId++).ToString());
			transaction.begin();
		}
		else
		{
			// Only a caller's transaction gets the action as a property, since it can hold several
			// actions.
			transaction.setProperty("action", _action);
		}
		
		// Entries are read two at a time; with five entries, pairs (0,1) and (2,3) are sent and
		// entry 4 is ignored. Each key must be a string or the cast throws.
		for (int i = 0; i + 1 < _properties.Length; i += 2)
		{
			transaction.setProperty((string)_properties[i], _properties[i + 1]);
		}
		
		// A caller's transaction is left open; its owner ends it.
		if (_transaction == null)	{ transaction.end(); }
	}
}
