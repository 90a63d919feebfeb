/*
 * Runs the vendor selection screen. On entry it downloads the ids of manufacturers that offer the
 * active caliber, then loads the UI scenes and fills the vendor panel from that list. Events
 * routed through ProcessEvent move the user from the vendor list, to one vendor's details, to that
 * vendor's prebuilt guns, and on to the model viewer or a bundle info mode. Vendor gun data and
 * gun models are fetched by coroutines that set downloadingState. Update polls that state each
 * frame to report failures and to cache finished models in downloadedFullGuns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// encapsulates all logic for the Vendor Select state of the application
/// it controls the creation and dispalying of the Vendor selection lists
/// as well as the management of the Vendor Select UI.
/// </summary>
public class VendorSelectMode : Mode
{	
	/// <summary>
	/// Camera settings name applied by SetInitialCamera on both Enter and Resume.
	/// </summary>
	const string initialCameraName = "Cam_PART_AR15_FullGun";
	/// <summary>
	/// Scene names loaded together in LoadUI and unloaded together in UnloadUI, so a new scene must
	/// be added to both methods.
	/// </summary>
	const string initialSceneName = "VendorSelect_Scene";
	const string vendorPanelSceneName = "VendorSelect_CompanyPanelScene";
	const string infoSceneName = "VendorSelect_InfoScene";
	const string companyInfoSceneName = "VendorSelect_CompanyInfoScene";
	const string gunInfoSceneName = "VendorSelectGun_InfoScene";
	const string panelSceneName = "VendorSelect_PanelScene";
	
	/// <summary>
	/// Event names handed to the panels by AddVendors and AddFullGuns and matched again as cases in
	/// ProcessEvent.
	/// </summary>
	const string SELECT_FULL_GUN = "SelectFullGun";
	const string SELECT_VENDOR = "SelectVendor";
	
	/// <summary>
	/// Messages shown by Update after a failed download; the full gun message gets the bundle's
	/// display name appended.
	/// </summary>
	const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	const string downloadingFullGunFailedMessage = "FAILED TO DOWNLOAD\nPREBUILT GUN:\n";
	
	/// <summary>
	/// Set by LoadUI and nulled by UnloadUI; the Show methods dereference them, so they assume
	/// LoadUI has already run.
	/// </summary>
	UIScene informationScene = null;
	UIScene companyInformationScene = null;
	UIScene gunInfoScene = null;
	ImageSelectScene vendorPanelScene = null;
	ImageSelectScene panelScene = null;
	/// <summary>
	/// Stays null when no button named VendorSelect_Info exists; every use checks for null first.
	/// </summary>
	UIButton infoButton = null;
	
	/// <summary>
	/// True while the full gun panel rather than the vendor panel is showing; it decides what Back
	/// (CanExit) and Select do.
	/// </summary>
	bool displayingFullGuns = false;
	
	/// <summary>
	/// Loaded gun models keyed by full gun id; Update adds a model once it finishes loading.
	/// </summary>
	Dictionary<int, GunModel> downloadedFullGuns = new Dictionary<int, GunModel>();
	/// <summary>
	/// Filled by DownloadManufacturerCalibers and passed by ref to AddVendors to build the vendor
	/// panel.
	/// </summary>
	List<int> ManufacturerIDForCaliber = new List<int>();
	
	
	
	public VendorSelectMode() : base( ModeType.VendorSelect )
	{
	}
	
	/// <summary>
	/// Null until a vendor is picked; Resume and the full gun paths dereference it without a check.
	/// </summary>
	public Manufacturer selectedVendor;
	public FullGunBundle selectedFullGun;
	
	
	public override void Enter()
	{
		// Start our base class functionality first.
		base.Enter();
		
		Debug.Log( "[VendorSelectMode] Enter()" );
		
		InputManager.ResetAllButtons();
		// The camera is set before the download starts, so it is already placed while the
		// downloading scene shows.
		SetInitialCamera();

		// LoadUI is not called here; the caliber download calls it when it ends, because the
		// vendor panel needs the downloaded id list.
		ModeManager.Coroutine( DownloadManufacturerCalibers() );
		
		// The mode becomes Active at once, before the caliber download ends; CanExit still blocks
		// leaving while IsDownloading is true.
		state = ModeState.Active;
		
		// Selections are cleared on every entry, so no vendor or gun picked earlier carries over.
		selectedVendor = null;
		selectedFullGun = null;
		
		InputManager.SetupTouch( 1, 1 );
	}
	
	
	public override void Suspend( ModeType _nextModeType )
	{
		Debug.Log( "[VendorSelectMode] Suspend()" );
		
		// If we are going to the model viewer, clean up this Mode entirely.
		if( ModeType.ModelViewer == _nextModeType )
		{
			// Going to the model viewer ends this mode through Exit. Exit keeps the current gun
			// model alive for the viewer and destroys the other cached models.
			Exit();
			return;
		}
			
		state = ModeState.Suspended;
		
		UnloadUI();
	}
	
	
	public override void Resume( ModeType _previousModeType )
	{
		Debug.Log( "[VendorSelectMode] Resume()" );
		
		SetInitialCamera();
		LoadUI();
		
		state = ModeState.Active;
		
		// The gun panel must be refilled because LoadUI builds only the vendor panel;
		// ShowSelectedFullGunInformation then unhides this panel and can reuse a cached model.
		panelScene.AddFullGuns( SELECT_FULL_GUN, selectedVendor.fullGuns, false, false );
		
		ShowSelectedFullGunInformation();
	}
	
	
	public override bool CanExit()
	{
		Debug.Log( "[VendorSelectMode] CanExit()" );
		
		// If we are displaying full guns, move back to company list
		if( displayingFullGuns )
		{
			// Back on the gun list returns to the vendor details, hides and drops the current gun
			// model, and refuses the exit so the mode stays active.
			ShowVendorInformation();

			if( null != GunModel.currentGun )
			{
				GunModel.currentGun.Show( false );
			}
			GunModel.currentGun = null;
			
			return false;
		}
		
		// Don't allow backing out if we are still downloading.
		if( IsDownloading() )
		{
			return false;
		}
		
		// Otherwise leaving is allowed only while the mode is Active, not while it is Suspended or
		// Exitting.
		return ModeState.Active == state;
	}
	public override void Exit()
	{
		// Call the base class to do the grunt work
		base.Exit();
		
		Debug.Log( "[VendorSelectMode] Exit()" );
		
		state = ModeState.Exitting;

		// The current gun is skipped so that it outlives this mode.
		foreach( GunModel _model in downloadedFullGuns.Values )
		{
			// Destroy all of our downloaded full guns
			if( _model != GunModel.currentGun )
			{
				GameObject.Destroy( _model.gameObject );
			}
		}

		UnloadUI();
		
		InputManager.SetupTouch( 0, 1 );
	}
	public void SetInitialCamera()
	{
		// Set camera to display information about an AR15.
		CameraManager.SetTargetFromCameraSettings( initialCameraName );
		CameraManager.StaticMode();
		CameraManager.SnapToTarget();
	}
	
	/// <summary>
	/// Loads the scene.
	/// </summary>
	protected override void LoadUI()
	{
		// Load a scene with the logo.
		UIManager.LoadScene( initialSceneName );
		informationScene = UIManager.LoadScene( infoSceneName );
		companyInformationScene = UIManager.LoadScene( companyInfoSceneName );
		gunInfoScene = UIManager.LoadScene( gunInfoSceneName );
		
		// Load the Panel UI
		panelScene = (ImageSelectScene)UIManager.LoadScene( panelSceneName );
		panelScene.deleteImagesOnExit = false;
		
		// Takes the first button with this name. The search does not reset infoButton beforehand,
		// so when nothing matches it keeps its previous value.
		foreach( SceneElementInformation _element in informationScene.elements )
		{
			if( UIElementType.Button != _element.element.type) continue;
			if( !_element.element.name.Equals( "VendorSelect_Info") ) continue;
			infoButton = (UIButton)_element.element;
			break;
		}
		if( infoButton != null )
		{
			infoButton.hidden = true;
		}
		
		// Load the Vendor Panel UI
		vendorPanelScene = (ImageSelectScene)UIManager.LoadScene( vendorPanelSceneName );
		vendorPanelScene.deleteImagesOnExit = false;
		
		// Set up the vendor panel
		vendorPanelScene.AddVendors( SELECT_VENDOR, ref ManufacturerIDForCaliber, false, false );
		
		// Turn off our information scene - will turn it back on when a vendor is selected
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;
		
		// Hide the full gun panel
		panelScene.hidden = true;
		
		// The UI always starts on the vendor panel, even when it is reloaded by Resume.
		displayingFullGuns = false;
		
		// MSRP calculations can change if this is a custom gun
		if( null != GunModel.heroGun )
			GunModel.heroGun.CalculateTotalMSRP();
	}
	
	protected override void UnloadUI()
	{
		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( infoSceneName );
		UIManager.UnloadScene( companyInfoSceneName );
		UIManager.UnloadScene( gunInfoSceneName );
		UIManager.UnloadScene( vendorPanelSceneName );
		UIManager.UnloadScene( panelSceneName );
		// Only the three information scenes are nulled; the panel references and infoButton keep
		// their values until the next LoadUI replaces them.
		informationScene = null;
		companyInformationScene = null;
		gunInfoScene = null;
	}
	
	public override bool ProcessEvent ( string _event, string _value, string _value2 )
	{
		Debug.Log ("[VendorSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )" );
		
		switch( _event )
		{
			// Buy and BuyClose leave the switch with break, so ProcessEvent returns false for them
			// even though they act.
			case "Buy":
				if( null != selectedFullGun )
				{	
					UIManager.DisplayBuyScene( ref selectedFullGun.bundle.dealers, 
												selectedFullGun.bundle.displayName, 
												selectedFullGun.bundle.manufacturer.name, 
												selectedFullGun.bundle.category.name, 
												selectedFullGun.bundle.msrp.ToString(), 
												selectedFullGun.bundle.isHeroBundle );
				}
				break;
				
			case "BuyClose":
				UIManager.CloseDealerBuyScene();
				break;
				
			case SELECT_VENDOR:
				int vendorID = -1;
				// Values that are not numbers, or are negative, are ignored. Picking the vendor
				// that is already selected returns early, so the view is not rebuilt.
				if( int.TryParse( _value, out vendorID ) )
				{
					if( 0 <= vendorID )
					{
						//don't update if seleceted the same one again.
						if(selectedVendor != null)
						{
							if(selectedVendor.id == vendorID)
								return true;
						}
						
						// If this gives null, ShowVendorInformation hides the info scenes instead
						// of filling them.
						selectedVendor = Manufacturer.GetManufacturer( vendorID );
						ShowVendorInformation();
					}
				}
				return true;
				
			case SELECT_FULL_GUN:

				int fullGunID = -1;
				if( int.TryParse( _value, out fullGunID ) )
				{
					if( 0 <= fullGunID )
					{
						//don't update if seleceted the same one again.
						if(selectedFullGun != null)
						{
							if(selectedFullGun.id == fullGunID)
								return true;
						}
						
						// Every cached model is destroyed and the cache emptied. Because of this,
						// the selection below always starts a new download; only Resume can reuse
						// a cached model.
						foreach( GunModel _model in downloadedFullGuns.Values )
						{
							if( _model == null )
								continue;

							GameObject.Destroy( _model.gameObject );
						}
						
						downloadedFullGuns.Clear();
						
						selectedFullGun = null;
						// The list is searched linearly. An unknown id leaves selectedFullGun
						// null, and the view is left as it was.
						foreach( FullGunBundle _fullGun in selectedVendor.fullGuns )
						{
							if( fullGunID == _fullGun.id )
							{
								selectedFullGun = _fullGun;
								break;
							}
						}

						if( null != selectedFullGun )
						{
							ShowSelectedFullGunInformation();
						}
					}
				}
				return true;
				
			case "InfoMode":
				if(selectedFullGun != null)
				{
					// Opens bundle info only when a gun is selected; the bundle and its category
					// name are set on the new mode before entering it.
					BundleInfoMode _mode = (BundleInfoMode)ModeManager.CreateMode( ModeType.BundleInfo );
					_mode.selectedBundle = selectedFullGun.bundle;
					_mode.categoryName = selectedFullGun.bundle.category.name;
					ModeManager.EnterMode( _mode );
				}
				return true;
				
			// Select works in two stages. On the vendor panel it opens that vendor's guns,
			// downloading them first if needed. On the gun panel it records the bundle and enters
			// the model viewer, which Suspend turns into a full Exit.
			case "Select":
				if( displayingFullGuns )
				{
					if( null == selectedFullGun ) return true;
					
					SplytUtils.AttachSelectedBundle(transaction, selectedFullGun.bundle);
					
					// Set to the proper state, model viewer is the only place we should be going from here.
					ModeManager.EnterMode( ModeManager.CreateMode( ModeType.ModelViewer ) );
				}
				else if( null != selectedVendor )
				{
					if( selectedVendor.DownloadRequired() )
						ModeManager.Coroutine( DownloadManufacturerGuns() );
					else
						ShowVendorFullGuns();
				}
				return true;
				
			case "CloseMessageBox":
				UIManager.CloseMessageScene();
				return true;
				
			case "LaunchVendorURL":
				if( null != selectedVendor )
				{
					// Nothing opens when the vendor has no url.
					string _url = selectedVendor.url;
					if( null != _url )
					{
						WebUtils.OpenUrl( _url, "VendorLogo", true );
					}
				}
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Started by Enter. It calls LoadUI both on success and on a request error, so the UI exists
	/// in either case. On error, Update's Failed branch then finds loaded scenes.
	/// </summary>
	public System.Collections.IEnumerator DownloadManufacturerCalibers()
	{
		Debug.Log( "[VendorSelectMode] DownloadManufacturerCalibers" );
		
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene( true, false );
		
		DownloadRequest request = WebUtils.ManufacturerCaliberQuery(GunModel.activeCaliber.calSize.ToString());
		yield return WebUtils.singleton.StartCoroutine( request.WaitForDownloadRequest() );
		
		if( !String.IsNullOrEmpty( request.error ) )
		{
			Debug.LogError( "[VendorSelectMode] Failed to load manufacturer caliber information from the web " + request.error );
			downloadingState = DownloadingState.Failed;
			LoadUI();
			yield break;
		}


		// The list is cleared only after the request succeeds, so a failed request keeps the
		// previous ids.
		ManufacturerIDForCaliber.Clear();
		
		XmlNode rootNode = XML.LoadRootXmlNode( request.www.text, "Manufacturers" );
		if( null != rootNode )
		{
			foreach( XmlNode node in rootNode.ChildNodes )
			{
				// Children that are not Manufacturer nodes, or that have no id attribute, are
				// skipped.
				if( XML.InvalidXmlNode(node, "Manufacturer") ) continue;

				if( null == node.Attributes["id"] )
					continue;
				
				string _id = node.Attributes["id"].Value;
				ManufacturerIDForCaliber.Add(Int32.Parse(_id));
			}
		}
		
		// The overlay is hidden and the state set to Finished before LoadUI builds the vendor
		// panel from the new ids.
		UIManager.DisplayDownloadingScene( false, false );
		downloadingState = DownloadingState.Finished;

		LoadUI();
	}
	
	/// <summary>
	/// Started by Select when the vendor needs a download. It fetches bundle, part and image data
	/// for the vendor's full guns and attaches each bundle to the gun with the same id. Any failure
	/// sets Failed and returns, leaving the message and the UI reset to Update.
	/// </summary>
	public System.Collections.IEnumerator DownloadManufacturerGuns()
	{
		Debug.Log( "[VendorSelectMode] DownloadManufacturerGuns" );

		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene( true, false );
		
		// Null entries in the vendor's gun list are left out of the query.
		List<int> fullGunIds = new List<int>();
		foreach( FullGunBundle _fullGun in selectedVendor.fullGuns )
		{
			if( null == _fullGun ) continue;
			fullGunIds.Add( _fullGun.id );
		}

		DownloadRequest request = WebUtils.ManufacturerFullGunQuery( fullGunIds );
		yield return WebUtils.singleton.StartCoroutine( request.WaitForDownloadRequest() );
		
		if( !String.IsNullOrEmpty( request.error ) )
		{
			Debug.LogError( "[VendorSelectMode] Failed to load manufacturer full gun information from the web " + request.error );
			downloadingState = DownloadingState.Failed;
			yield break;
		}

		List<BundleInformation> loadedBundles = BundleInformation.LoadBundlesFromXml( request.www.text );
		
		// An empty or unparsable reply counts as a failure, the same as a request error.
		if( null == loadedBundles || 0 >= loadedBundles.Count )
		{
			Debug.LogError( "[VendorSelectMode] Failed to load bundle information from:\n" + request.www.text );
			downloadingState = DownloadingState.Failed;
			yield break;
		}

		// Go get part information for afore mentioned bundle.
		yield return ModeManager.Coroutine( BundleInformation.DownloadPartInformation( loadedBundles, true ) );
		// Part information must load before image information is requested for the same bundles.
		if( BundleInformation.DownloadFailed() )
		{
			Debug.LogError( "[VendorSelectMode] Failed to load associated bundle information" );
			downloadingState = DownloadingState.Failed;
			yield break;
		}

		// Go get Texture information
		yield return ModeManager.Coroutine( BundleInformation.DownloadImageInformation( loadedBundles ) );

		// Loops over a ToArray copy because matched bundles are removed from loadedBundles inside
		// the loop. Whatever remains afterwards had no full gun with its id.
		foreach( BundleInformation bundleInfo in loadedBundles.ToArray() )
		{
			foreach( FullGunBundle _fullGun in selectedVendor.fullGuns )
			{
				if( _fullGun.id != bundleInfo.id ) continue;
				_fullGun.bundle = bundleInfo;
				_fullGun.name = bundleInfo.displayName;
				loadedBundles.Remove( bundleInfo );
			}
		}

		// Unmatched bundles are only logged, along with all of the vendor's gun ids for
		// comparison; the gun panel is still shown.
		if( 0 < loadedBundles.Count )
		{
			string _bundleIDs = string.Empty;
			
			foreach( BundleInformation bundleInfo in loadedBundles )
			{
				_bundleIDs += " " + bundleInfo.id;
			}
			
			string _fullGunIDs = string.Empty;
			foreach( FullGunBundle _fullGun in selectedVendor.fullGuns )
			{
				_fullGunIDs += " " + _fullGun.id;
			}
			
			Debug.LogWarning( "[BundleInformation] Failed to find full guns for all the downloaded full gun bundles: " + _bundleIDs + " -- " + _fullGunIDs );
		}
		
		// The gun panel is filled before the downloading overlay is hidden.
		ShowVendorFullGuns();
		
		UIManager.DisplayDownloadingScene( false, false );
		downloadingState = DownloadingState.Finished;
	}
	
	/// <summary>
	/// Shows the chosen vendor's details on the vendor panel and clears any gun selection. With no
	/// vendor set, it only hides the info scenes and returns.
	/// </summary>
	private void ShowVendorInformation()
	{
		if( infoButton != null )
		{
			infoButton.hidden = true;
		}
		
		if( null == selectedVendor )
		{
			informationScene.hidden = true;
			companyInformationScene.hidden = true;
			gunInfoScene.hidden = true;
			return;
		}
		else
		{
			informationScene.hidden = false;
			companyInformationScene.hidden = false;
			vendorPanelScene.hidden = false;
			
			panelScene.hidden = true;
			gunInfoScene.hidden = true;
			
			displayingFullGuns = false;
			selectedFullGun = null;
			SplytUtils.SetVendor(transaction, selectedVendor);
			
			// Each info element except the info button is unhidden and then filled according to
			// its name.
			foreach(SceneElementInformation _element in informationScene.elements )
			{
				UIElement uiElement = _element.element;
				if(uiElement == infoButton)
			       continue;
				
				uiElement.hidden = false;
				switch( uiElement.name )
				{
				case "VendorSelect_Category01":
					uiElement.SetDynamicText( selectedVendor.name );
					break;
				case "VendorSelect_ManufacturerLogo":
					Texture2D _manMiniLogo = selectedVendor.GetLogo();
					if( null != _manMiniLogo )
					{
						uiElement.SetDynamicLabel( _manMiniLogo, true, true, true );
					}
					else
					{
						uiElement.hidden = true;
					}
					break;
					
				default:
					if( uiElement.name.StartsWith("VendorSelect_Field") || uiElement.name.StartsWith("VendorSelect_Category") )
					{
						// The last two characters give the row number. For example,
						// VendorSelect_Field03 gives 3, so its row shows the vendor's phone, or
						// "-" when it has none. TryParse leaves 0 on failure, which matches no
						// case, so the element gets empty text; rows other than 2 to 4 are emptied
						// the same way.
						int length = uiElement.name.Length;
						string subString = uiElement.name.Substring( length - 2, 2 );
						int elementNumber = -1;
						if( !int.TryParse( subString, out elementNumber ) || 0 > elementNumber )
						{
							Debug.LogWarning("[VendorSelectMode] Unable parse int in element name " + uiElement.name );
						}
						
						string categoryString = string.Empty;
						string valueString = string.Empty;
						
						switch( elementNumber )
						{
						case 2:
							categoryString = "Website";
							if( selectedVendor.url != null )
							{
								valueString = selectedVendor.url;
							}
							else
							{
								valueString = "-";
							}
							break;
						case 3:
							categoryString = "Phone";
							if( selectedVendor.phone != null )
							{
								valueString = selectedVendor.phone;
							}
							else
							{
								valueString = "-";
							}
							break;
						case 4:
							categoryString = "Email";
							if( selectedVendor.email != null )
							{
								valueString = selectedVendor.email;
							}
							else
							{
								valueString = "-";
							}
							break;
						}
						
						if( uiElement.name.StartsWith("VendorSelect_Category") )
						{
							uiElement.SetDynamicText(categoryString);
						}
						else if ( uiElement.name.StartsWith("VendorSelect_Field")  )
						{
							uiElement.SetDynamicText(valueString);
						}
					}
					break;
				}
			}
			
			// Every company info element is shown; only VendorSelect_BioText is filled, and it is
			// hidden when the vendor has no description.
			foreach(SceneElementInformation _element in companyInformationScene.elements )
			{
				UIElement uiElement = _element.element;
				
				uiElement.hidden = false;
				switch( uiElement.name )
				{
				case "VendorSelect_BioText":
					if( selectedVendor.description != null )
					{
						uiElement.SetDynamicText(selectedVendor.description);
					}
					else
					{
						uiElement.hidden = true;
					}
					break;
				}
			}
		}
		
		// Highlights the vendor's button. This is reached only with a vendor set, because the null
		// branch returns.
		vendorPanelScene.SetSelectedButton( selectedVendor.id );
	}
	
	/// <summary>
	/// Switches to the gun panel with no gun picked. It is called after the gun download, after a
	/// failed model download, and from Select.
	/// </summary>
	private void ShowVendorFullGuns()
	{
		panelScene.AddFullGuns( SELECT_FULL_GUN, selectedVendor.fullGuns, false, false );
		
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;
		
		vendorPanelScene.hidden = true;
		panelScene.hidden = false;
		
		displayingFullGuns = true;
		selectedFullGun = null;
		SplytUtils.SelectedVendor(transaction, selectedVendor);
	}

	
	/// <summary>
	/// Fills the gun details and shows the model, either from downloadedFullGuns or through a new
	/// download that Update watches. If no gun or bundle is chosen, it switches panels and returns.
	/// </summary>
	private void ShowSelectedFullGunInformation()
	{
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;

		vendorPanelScene.hidden = true;
		panelScene.hidden = false;
		
		displayingFullGuns = true;

		if( null == selectedFullGun || null == selectedFullGun.bundle ) return;
		
		SplytUtils.SetSelectedBundle(transaction, selectedFullGun.bundle);
		
		Category fullGunCategory = Category.GetCategory( "FullGun" );

		List<string> labels = new List<string>();
		List<string> values = new List<string>();
		
		// Collects label and value pairs, in list order, for FullGun metadata that has a
		// non-negative displayOrder and a value on this bundle.
		foreach( CategoryMetadata cm in fullGunCategory.relevantMetadata )
		{
			if( cm.displayOrder < 0 )
				continue;
			
			string value = selectedFullGun.bundle.GetMetadataValue( cm.name );
			if( value != null )
			{
				labels.Add( cm.displayName );
				values.Add( value );
			}
		}

		// A bundle with SelectPrompt metadata opens a message box with that text as soon as it is
		// shown.
		string selectPrompt = selectedFullGun.bundle.GetMetadataValue( "SelectPrompt" );
		if( selectPrompt != null )
		{
			UIManager.DisplayMessageScene( selectPrompt, "CloseMessageBox", string.Empty );
		}

		foreach( SceneElementInformation _element in informationScene.elements )
		{
			UIElement uiElement = _element.element;
			// Only labels with dynamic text are filled; other elements are left alone.
			if( uiElement.type != UIElementType.Label || false == uiElement.dynamicText )
				continue;
			
			uiElement.hidden = false;
			switch( uiElement.name )
			{
				case "VendorSelect_Category01":
					uiElement.SetDynamicText( selectedVendor.name );
					break;
					
				default:
					int length = uiElement.name.Length;
					string subString = uiElement.name.Substring( length - 2, 2 );
					int elementNumber = -1;
					// When a name does not end in two digits, the label keeps its current text.
					if( !int.TryParse( subString, out elementNumber ) || 0 > elementNumber )
					{
						Debug.LogWarning("[VendorSelectMode] Unable parse int in element name " + uiElement.name );
						break;
					}
	
					string categoryString = string.Empty;
					string valueString = string.Empty;
					
					// Rows 2 to 4 are fixed: name, MSRP and weight (MSRP 1299.5 shows "$1299.50").
					// Higher rows take metadata at index row minus 3, so row 5 shows labels[2].
					// Rows below 2, and rows past the end of the metadata, get empty text.
					switch( elementNumber )
					{
						case 2:
							categoryString = "Name";
							valueString = selectedFullGun.name;
							break;
						case 3:
							categoryString = "MSRP";
							valueString = selectedFullGun.bundle.msrp.ToString( "$0.00" );
							break;
						case 4:
							categoryString = "Weight";
							float weight = 0f;
							// Part weights are summed in ounces; parts with no information are
							// skipped. Above 16, the weight prints as pounds plus the remaining
							// ounces, so 40 gives "2 lbs 8.00 oz"; exactly 16 gives "16.00 oz".
							foreach( BundlePart _part in selectedFullGun.bundle.bundleParts )
							{
								PartInformation partInfo = PartInformation.GetPartInformation( _part.id );
								if( null != partInfo )
								{
									weight += partInfo.weight;
								}
							}
							if( weight > 16.0f )
							{
								valueString = Mathf.Floor( weight / 16.0f ).ToString("0") + " lbs " + ( weight % 16.0f ).ToString("0.00") + " oz";
							}
							else
							{
								valueString = weight.ToString( "0.00" ) + " oz";
							}
							break;
						default:
							if( 3 >= elementNumber ) break;
							int index = elementNumber - 3;
							if( index < labels.Count )
							{
								categoryString = labels[index];
								if( null != values[index] )
								{
									valueString = values[index];
								}
							}
							break;
						}
	
						if( uiElement.name.StartsWith("VendorSelect_Category") )
						{
							uiElement.SetDynamicText(categoryString);
						}
						else if ( uiElement.name.StartsWith("VendorSelect_Field")  )
						{
							uiElement.SetDynamicText(valueString);
						}
						break;
					}
			}
		
		gunInfoScene.hidden = false;
		panelScene.SetSelectedButton( selectedFullGun.id );
		if( infoButton != null )
		{
			infoButton.hidden = false;
		}
		
		// The previous model is only hidden here; it is destroyed elsewhere, in ProcessEvent or
		// Exit.
		if( null != GunModel.currentGun )
		{
			GunModel.currentGun.Show( false );
		}
		
		//check if the model has already been downloaded.
		if( downloadedFullGuns.ContainsKey(selectedFullGun.id) )
		{
			// A cached model is shown right away, and no download needs watching.
			GunModel.currentGun = downloadedFullGuns[selectedFullGun.id];
			GunModel.currentGun.Show( true );
			downloadingState = DownloadingState.Finished;
		}
		else
		{
			// The new model runs its own download coroutine. Update polls it in the ModelData
			// state and adds it to the cache once it is loaded.
			GunModel _model = GunModel.CreateInstance( SceneManager.GunType, SceneManager.GunRootCategory );
			_model.name = selectedFullGun.name;
			
			UIManager.DisplayDownloadingScene( true, false );
			downloadingState = DownloadingState.ModelData;

			_model.StartCoroutine( _model.DownloadFullGun( selectedFullGun.bundle ) );
			GunModel.currentGun = _model;
		}
	}
	
	/// <summary>
	/// Polls the download state each frame; only Failed and ModelData lead to any action.
	/// </summary>
	public override void Update()
	{
		switch( downloadingState )
		{
		// Failed can come from either download coroutine. Resetting to Idle at once makes the
		// message appear a single time, and the vendor view is restored.
		case DownloadingState.Failed:
			Debug.LogError( "[MainMenuMode] Failed to load information from server" );
			UIManager.DisplayDownloadingScene( false, false );
			downloadingState = DownloadingState.Idle;
			ShowVendorInformation();
			// WebUtils._CrackedDevice selects the fixed error code message instead of the general
			// one.
			if( WebUtils._CrackedDevice )
			{
				UIManager.DisplayMessageScene( downloadingCrackedMessage, "CloseMessageBox", string.Empty );
			}
			else
			{
				UIManager.DisplayMessageScene( downloadingFailedMessage, "CloseMessageBox", string.Empty );
			}
							
			break;
				
		case DownloadingState.ModelData:
			// A failed model download destroys the model, drops any cache entry for the gun, and
			// returns to the gun list with a message naming the bundle.
			if( GunModel.currentGun != null && GunModel.currentGun.DownloadFailed() )
			{
				Debug.LogError( "[VendorSelectMode] Failed to download full gun" );
				UIManager.DisplayDownloadingScene( false, false );
				downloadingState = DownloadingState.Idle;
				
				// The name is read before ShowVendorFullGuns clears selectedFullGun.
				string _bundleName = selectedFullGun.bundle.displayName;
				
				if( null != GunModel.currentGun )
				{
					if( downloadedFullGuns.ContainsKey(selectedFullGun.id) )
					{
						downloadedFullGuns.Remove(selectedFullGun.id);
					}
					
					GameObject.Destroy( GunModel.currentGun.gameObject );
				}
				
				ShowVendorFullGuns();
				if( WebUtils._CrackedDevice )
				{
					UIManager.DisplayMessageScene( downloadingCrackedMessage, "CloseMessageBox", string.Empty );
				}
				else
				{
					UIManager.DisplayMessageScene( downloadingFullGunFailedMessage + _bundleName, "CloseMessageBox", string.Empty );
				}
			}
			else if( GunModel.currentGun.IsLoaded() )
			{
				// The finished model is cached under the selected gun id, so Resume can show it
				// again without a download.
				if( null != selectedFullGun )
				{
					downloadedFullGuns.Add(selectedFullGun.id, GunModel.currentGun);
				}
				UIManager.DisplayDownloadingScene( false, false );
				downloadingState = DownloadingState.Finished;
			}
			break;
		}
	}
}
