/*
 * Maps touch input onto mouse-style button state held in static fields that other code reads. One
 * finger counts as a held left button; two fingers count as a held middle button whose pinch
 * distance feeds mouseScrollWheelDelta. This runs in LateUpdate, so code reading it in Update sees
 * the previous frame's state. When a button is first pressed, or the scroll delta is non-zero,
 * UIManager.UIConsumesInput decides inputConsumed and clickConsumed. TouchDeviceScroll is a
 * separate static helper: callers pass it a scroll position each frame and get it back moved by
 * drag or decaying momentum.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	/// <summary>
	/// Distance in screen pixels a touch must move from where it began before TouchDeviceScroll
	/// treats it as a drag.
	/// </summary>
	public const int SCROLL_CUTOFF = 60;

	/// <summary>
	/// Number of recent touch positions and frame times kept for the release fling.
	/// </summary>
	private const int NumTouchFramesToTrack = 5;

	public class ButtonInformation
	{
		public bool justDown;
		public bool justUp;
		public bool downLastFrame;
		public bool down;
		public bool clicked;
		public float timeWhenPressed;

		public ButtonInformation()
		{
		}
	}

	public static float MAXIMUM_CLICK_TIME = 0.5f;

	public static bool inputConsumed = false;

	public static bool clickConsumed = false;

	public static ButtonInformation leftMouseButton = new ButtonInformation();

	public static ButtonInformation rightMouseButton = new ButtonInformation();

	public static ButtonInformation middleMouseButton = new ButtonInformation();

	public static Vector3 mousePosition;
	public static Vector2 mouseDelta;

	private static int ZOOM_DEAD_ZONE = 10;
	private static float ZOOM_SPEED_MULT = 0.0001f;
	public static float mouseScrollWheelDelta;
	public float prevTouchDelta = 0.0f;
	private static float ZOOM_INTERP_VALUE = 0.9f;
	private static float ZOOM_INTERP_CUTOFF = 0.1f;

	void Start()
	{
		mousePosition = Vector3.zero;
		mouseDelta = Vector2.zero;
		mouseScrollWheelDelta = 0.0f;
	}

	/// <summary>
	/// Call once per frame per button with its raw state. clicked is true for one frame when a
	/// press shorter than MAXIMUM_CLICK_TIME is released: pressed at 3.0s and released at 3.3s
	/// gives a click, released at 3.6s does not. justDown and justUp compare against downLastFrame,
	/// so a second call for the same button in one frame would clear them.
	/// </summary>
	public void UpdateButtonInformation(ButtonInformation _button, bool _down)
	{
		_button.clicked = false;

		// Was Up
		if (_button.down == true && _down == false)
		{
			_button.down = false;

			if ((Time.time - _button.timeWhenPressed) < MAXIMUM_CLICK_TIME)
			{
				_button.clicked = true;
			}
		}
		// Was Down
		else if (_button.down == false && _down == true)
		{
			_button.down = true;
			_button.timeWhenPressed = Time.time;
		}
		// Update frame information
		_button.justDown = false;
		if (_button.downLastFrame == false && _button.down == true) {
			_button.justDown = true;
		}
		_button.justUp = false;
		if (_button.downLastFrame == true && _button.down == false) {
			_button.justUp = true;
		}
		_button.downLastFrame = _down;
	}

	void Update()
	{
		// We don't do anything here because we need to use LateUpdate.
	}

	/// <summary>
	/// Pinch zoom: delta is how much the gap between the two touches grew since the last frame, and
	/// changes under ZOOM_DEAD_ZONE pixels count as none. While the fingers are not pinching, the
	/// middle button is held, so a steady two-finger drag acts as a middle-button drag. A pinch
	/// releases it and sets mouseScrollWheelDelta to delta times 0.0001, e.g. a 50-pixel spread
	/// gives 0.005.
	/// </summary>
	void Update_2Fingers()
	{
		Vector2 touch1Pos = Input.GetTouch (0).position;
		Vector2 touch2Pos = Input.GetTouch (1).position;
		Vector2 distance = touch1Pos - touch2Pos;

		Vector2 touchOnePrevPos = Input.GetTouch (0).position - Input.GetTouch (0).deltaPosition;

		Vector2 touchTwoPrevPos = Input.GetTouch (1).position - Input.GetTouch (1).deltaPosition;

		Vector2 prevDistance = touchOnePrevPos - touchTwoPrevPos;
		
		float delta = distance.magnitude - prevDistance.magnitude;

		if(Input.GetTouch(0).phase == TouchPhase.Began)
		{
			prevTouchDelta = distance.magnitude;
		}

		if(Mathf.Abs(delta) < ZOOM_DEAD_ZONE)
		{
			delta = 0.0f;
		}

		if(delta == 0)
		{
			if(mouseScrollWheelDelta != 0.0f)
			{
				// Lerp with t of 0.9 keeps a tenth of the value each idle frame; e.g. 0.5 becomes
				// 0.05, which is under ZOOM_INTERP_CUTOFF and snaps to zero.
				mouseScrollWheelDelta = Mathf.Lerp(mouseScrollWheelDelta, 0.0f, ZOOM_INTERP_VALUE);
				if(Mathf.Abs(mouseScrollWheelDelta) < ZOOM_INTERP_CUTOFF)
				{
					mouseScrollWheelDelta = 0.0f;
				}
			}
			UpdateButtonInformation(middleMouseButton, true);

		}
		else
		{
			mouseScrollWheelDelta = delta * ZOOM_SPEED_MULT;

			UpdateButtonInformation(middleMouseButton, false);
		}
	}

	void LateUpdate()
	{
		mouseDelta = Vector2.zero;

		// Touch device touches
		if( Input.touchCount > 0 )
		{
			mousePosition = Input.GetTouch(0).position;

			if( Input.touchCount == 2 )
			{
				Update_2Fingers();
				UpdateButtonInformation(leftMouseButton, false);
			}
			else
			{
				UpdateButtonInformation(leftMouseButton, true);
				UpdateButtonInformation(middleMouseButton, false);
				
				// When a single touch lifts, each child collider of this object is raycast from
				// the touch point up to 10000 units, and each one hit gets OnMouseUpAsButton, the
				// message Unity sends for mouse clicks.
				if(Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
					
					foreach(Collider c in colliders)
					{
						Ray upRay = Camera.main.ScreenPointToRay(Input.GetTouch (0).position);
						
						RaycastHit upInfo = new RaycastHit();
						
						if (c.Raycast (upRay, out upInfo, 10000))
						{
							upInfo.collider.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
						}
					}
				}
			}

			// touch movement
			
			if(Input.GetTouch (0).phase == TouchPhase.Moved)
			{
				// The first touch's pixel movement scaled by frame time and 0.1; mouseDelta is
				// zeroed at the top of every LateUpdate, so it lasts only the frame it was set.
				mouseDelta = Input.GetTouch (0).deltaPosition * Time.deltaTime * 0.1f;
			}
		}
		// Mouse button presses
		else
		{
			// With no touches, both emulated buttons are released and the zoom value cleared; the
			// real mouse is not read here.
			mouseScrollWheelDelta = 0.0f;
			UpdateButtonInformation(leftMouseButton, false);
			UpdateButtonInformation(middleMouseButton, false);
			prevTouchDelta = 0.0f;
		}
		
		// The UI check runs only on the press frame and holds for the whole press. Release clears
		// inputConsumed but leaves clickConsumed set, so the finished click still shows whether it
		// went to the UI.
		if (leftMouseButton.justDown) {
			// Just pressed this frame. Update if the UI consumes this event
			inputConsumed = UIManager.UIConsumesInput();
			clickConsumed = inputConsumed;
		}

		if (leftMouseButton.justUp) {
			// We can always get a new button up, so don't consider it consumed anymore.
			inputConsumed = false;
		}

		
		if (middleMouseButton.justDown) {
			// Just pressed this frame. Update if the UI consumes this event
			inputConsumed = UIManager.UIConsumesInput();
			clickConsumed = inputConsumed;
		}

		if (middleMouseButton.justUp) {
			// We can always get a new button up, so don't consider it consumed anymore.
			inputConsumed = false;
		}

		// Mouse Scroll Wheel
		if (mouseScrollWheelDelta != 0) {
			// New scroll wheel event. Update if it's consumed.
			inputConsumed = UIManager.UIConsumesInput();
			clickConsumed = inputConsumed;
		}
	}

	/// <summary>
	/// Momentum shrinks by scrollFriction times deltaTime of itself each frame; at 1.9 and 60 fps
	/// that is about 3% per frame.
	/// </summary>
	public static float scrollFriction = 1.9f;
	/// <summary>
	/// Per-axis speed below which momentum on that axis is dropped to zero.
	/// </summary>
	public static float minMomentum = 0.5f;
	public static float minMomentumDistancePctX = 0.75f;
	public static float minMomentumDistancePctY = 0.75f;

	public static Vector2 scrollMomentum = Vector2.zero;
	public static Vector2 scrollStartPos = Vector2.zero;
	public static Vector2 touchStartPos = Vector2.zero;
	
	private static float horizontalTouchDrag;
	private static float verticalTouchDrag;
	private static Vector2 prevScrollPosition;
	public static bool MovedThisFrame = false;
	private static Vector2[] prevTouchPositions = new Vector2[NumTouchFramesToTrack];
	private static float[] prevtouchDTs = new float[NumTouchFramesToTrack];

	/// <summary>
	/// Sets the factors that turn finger pixels into scroll units on each axis and stops any
	/// momentum. Call this before TouchDeviceScroll, since both factors default to zero and a drag
	/// would not move.
	/// </summary>
	public static void SetupTouch(float _verticalScroll, float _horizontalScroll)
	{
		horizontalTouchDrag = _horizontalScroll;
		verticalTouchDrag = _verticalScroll;
		scrollMomentum = Vector2.zero;
	}

	public static Vector2 ResetScrollPosition(Vector2 scrollPosition)
	{
		scrollPosition = Vector2.zero;
		scrollMomentum = Vector2.zero;
		return scrollPosition;
	}

	public static void ResetAllButtons()
	{
		ResetButtonInformation(leftMouseButton);
		ResetButtonInformation(middleMouseButton);
		ResetButtonInformation(rightMouseButton);
	}

	public static void ResetButtonInformation(ButtonInformation _button)
	{
		_button.clicked = false;
		_button.down = false;
		_button.justDown = false;
		_button.justUp = false;
		_button.downLastFrame = false;
		_button.timeWhenPressed = Time.time;
		_button.clicked = false;
	}

	/// <summary>
	/// Call once per frame with the current scroll position and keep the returned value. During a
	/// drag the position is the scroll at touch start plus the total finger offset, not a per-frame
	/// sum; dragging right lowers x and dragging up raises y.
	/// </summary>
	public static Vector2 TouchDeviceScroll(Vector2 scrollPosition)
	{
		if (Input.touches.Length > 0) {
			Touch touch = Input.touches[0];
			if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved) 
			{ 
				scrollMomentum = Vector2.zero; 
			}

			if (touch.phase == TouchPhase.Began)
			{
				MovedThisFrame = false;
				scrollStartPos = scrollPosition;
				touchStartPos = touch.position;
				// A new touch fills the history with its start point and zero times, so a quick
				// flick has no samples left over from the previous touch.
				for (int i = 0; i < prevTouchPositions.Length; i++)
				{
					prevTouchPositions[i] = touchStartPos;
					prevtouchDTs[i] = 0.0f;
				}
			} 
			else if(touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
			{
				Vector2 currPos = touch.position;
				Vector2 deltaPos = currPos - touchStartPos;

				// Movement within SCROLL_CUTOFF of the start is ignored, so a tap does not scroll.
				// Past it, the full offset applies: a 70-pixel drag with a drag factor of 0.5
				// moves the scroll by 35.
				if (Mathf.Abs(deltaPos.magnitude) > SCROLL_CUTOFF)
				{
					MovedThisFrame = true;

					// Shifts the history one slot older and stores this frame in slot 0, so the
					// last slot holds the position from five recorded frames ago.
					for(int i = prevTouchPositions.Length-1; i > 0; i--)
					{
						prevTouchPositions[i] = prevTouchPositions[i-1];
						prevtouchDTs[i] = prevtouchDTs[i-1];
					}
					prevTouchPositions[0] = currPos;
					prevtouchDTs [0] = Time.deltaTime;

						scrollPosition.x = scrollStartPos.x - deltaPos.x * horizontalTouchDrag;

						scrollPosition.y = scrollStartPos.y + deltaPos.y * verticalTouchDrag;

				}
			}
			else if (touch.phase == TouchPhase.Ended)
			{
				scrollStartPos = Vector2.zero;
				touchStartPos = Vector2.zero;
				scrollMomentum = Vector2.zero;

				// A fling starts only if the release point is more than SCROLL_CUTOFF from the
				// oldest stored position. The momentum used is the last frame's finger movement,
				// scaled by the drag factors and divided by frame time.
				Vector2 deltaPos = (touch.position - prevTouchPositions[prevTouchPositions.Length-1]);

				if (Mathf.Abs(deltaPos.magnitude) > SCROLL_CUTOFF)
				{

					float dt = Time.deltaTime;
					foreach (float frameDT in prevtouchDTs)
					{
						dt += frameDT;
					}
					scrollMomentum.x = deltaPos.x * horizontalTouchDrag / dt;
					scrollMomentum.y = deltaPos.y * verticalTouchDrag / dt;
					
					scrollMomentum = new Vector2(touch.deltaPosition.x * horizontalTouchDrag, touch.deltaPosition.y * verticalTouchDrag) / Time.deltaTime;
				}
			}
		}
		
		// Each frame, momentum moves the position by momentum times frame time with the same axis
		// signs as a drag, then decays. A new touch that begins or moves stops it.
		if (scrollMomentum != Vector2.zero)
		{
			scrollPosition.x -= scrollMomentum.x * Time.deltaTime;
			scrollPosition.y += scrollMomentum.y * Time.deltaTime;
			scrollMomentum *= (1.0f - (scrollFriction * Time.deltaTime)); 
			
			if(Mathf.Abs(scrollMomentum.x) < minMomentum)  { scrollMomentum.x = 0; }
			if(Mathf.Abs(scrollMomentum.y) < minMomentum)  { scrollMomentum.y = 0; }
		}
		return scrollPosition;
	}
}
