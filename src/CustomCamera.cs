using UnityEngine;

/// <summary>
/// Controller on the main camera, driven through CameraManager. It keeps a target pose (from a
/// transform or a CameraSettings preset) and an orbit around an orbit target, and places the
/// camera each frame by its mode: Static leaves it where it was put; Orbit and LimitedOrbit turn
/// it around the orbit target by one-finger drags and zoom by pinching; AimDownSight holds the
/// target pose; ZPanAndZoom keeps the target pose and moves the camera from it by an offset, in the
/// camera's axes, that a two-finger drag pans and a pinch zooms. Touches that start on the UI are
/// ignored. Distances are in the world's unit, the inch.
/// </summary>
public class CustomCamera : MonoBehaviour {
	public delegate void TransitionEndedDelegate();

	/// <summary>
	/// Seconds a transition takes. A named camera animation (the main menu's "Gun_Porn_LONG"
	/// shots) is a slow move and takes the longer time.
	/// </summary>
	public static float TRANSITION_TIME = 0.5f;
	public static float ANIMATION_TRANSITION_TIME = 5.0f;
	/// <summary>
	/// Degrees of orbit per pixel of drag, and ZPanAndZoom offset units per pixel.
	/// </summary>
	public static float ORBIT_SPEED = 0.3f;
	public static float PAN_SPEED = 0.394f;

	public OrbitCameraInfo orbit = new OrbitCameraInfo();

	private CustomCameraMode mode = CustomCameraMode.Static;
	private Camera cameraComponent;

	private Transform targetTransform;		// followed in AimDownSight when the target came from a transform
	private Vector3 targetPosition;
	private Quaternion targetRotation;
	private float targetFieldOfView;

	private Transform orbitTarget;
	private OrbitCameraInfo minimumOrbit;
	private OrbitCameraInfo maximumOrbit;
	private Vector3 panOffset;				// ZPanAndZoom: camera position from the target pose, in the camera's axes

	private bool inputEnabled = true;
	private bool touchChecked = false;		// the UI has been asked about the current touch
	private bool touchConsumed = false;

	private bool transitioning = false;
	private bool transitionToOrbit;
	private float transitionTime;
	private float transitionDuration;
	private Vector3 transitionStartPosition;
	private Quaternion transitionStartRotation;
	private float transitionStartFieldOfView;
	private TransitionEndedDelegate transitionEnded;
	private bool transitionChangesMode;
	private CustomCameraMode transitionNextMode;

	public void Awake() {
		cameraComponent = GetComponent<Camera>();
		targetPosition = transform.position;
		targetRotation = transform.rotation;
		targetFieldOfView = cameraComponent.fieldOfView;
		SetOrbitLimits(null, null);
	}

	public void SetTargetFromTransform(Transform _transform) {
		targetTransform = _transform;
		targetPosition = _transform.position;
		targetRotation = _transform.rotation;
		targetFieldOfView = cameraComponent.fieldOfView;
	}

	public void SetTargetFromCameraSettings(CameraSettings _settings) {
		targetTransform = null;
		targetPosition = _settings.position;
		targetRotation = Quaternion.Euler(_settings.rotation);
		targetFieldOfView = _settings.fieldOfView;
	}

	/// <summary>
	/// Without an initial orbit the orbit is worked out from the target pose, so that orbiting
	/// starts from the pose the last SetTarget call gave. Missing limits take the defaults.
	/// </summary>
	public void SetOrbitTargetFromTransform(Transform _orbitTransform, OrbitCameraInfo _initialOrbit, OrbitCameraInfo _minimumOrbit, OrbitCameraInfo _maximumOrbit) {
		orbitTarget = _orbitTransform;
		SetOrbitLimits(_minimumOrbit, _maximumOrbit);
		if (_initialOrbit != null) {
			orbit.Clone(_initialOrbit);
		} else if (orbitTarget != null) {
			// Angles from the target rotation; the looked-at point is where the view line passes
			// the orbit target, so the orbit pose is the target pose (less any roll).
			Vector3 pivot = orbitTarget.position;
			Vector3 forward = targetRotation * Vector3.forward;
			float distance = Vector3.Dot(pivot - targetPosition, forward);
			if (distance < 0.394f) {
				distance = Vector3.Distance(pivot, targetPosition);
			}
			Vector3 angles = targetRotation.eulerAngles;
			orbit.angleX = Mathf.DeltaAngle(0f, angles.x);
			orbit.angleY = Mathf.DeltaAngle(0f, angles.y);
			orbit.distance = distance;
			orbit.positionOffset = targetPosition + forward * distance - pivot;
		}
	}

	public void SetOrbitInfoFromCameraSettings(CameraSettings _settings) {
		if (_settings.orbit == null) {
			Debug.LogWarning("[CustomCamera] Camera settings " + _settings.name + " have no orbit");
			return;
		}
		orbit.Clone(_settings.orbit);
	}

	public void SnapToTarget(bool _hasOrbitTarget) {
		transitioning = false;
		Vector3 position;
		Quaternion rotation;
		GetGoalPose(_hasOrbitTarget, out position, out rotation);
		transform.position = position;
		transform.rotation = rotation;
		cameraComponent.fieldOfView = targetFieldOfView;
	}

	public void TransitionToTarget(string _animation, TransitionEndedDelegate _delegate, bool _hasOrbitTarget) {
		StartTransition(_animation, _hasOrbitTarget);
		transitionEnded = _delegate;
		transitionChangesMode = false;
	}

	public void TransitionToTarget(string _animation, CustomCameraMode _nextCameraMode, bool _hasOrbitTarget) {
		StartTransition(_animation, _hasOrbitTarget);
		transitionEnded = null;
		transitionChangesMode = true;
		transitionNextMode = _nextCameraMode;
	}

	/// <summary>
	/// A transition under way keeps running; its own next mode, if it has one, wins when it ends.
	/// </summary>
	public void SetMode(CustomCameraMode _mode) {
		mode = _mode;
	}

	public void SetInitalOffset(Vector3 _offset) {
		panOffset = _offset;
	}

	public void EnableInput(bool _enable) {
		inputEnabled = _enable;
	}

	/// <summary>
	/// The current pose, with a copy of the current orbit.
	/// </summary>
	public CameraSettings GetCurrentCameraSettings() {
		CameraSettings settings = new CameraSettings();
		settings.name = "Current";
		settings.position = transform.position;
		settings.rotation = transform.eulerAngles;
		settings.fieldOfView = cameraComponent.fieldOfView;
		settings.orbit = new OrbitCameraInfo();
		settings.orbit.Clone(orbit);
		return settings;
	}

	public void LateUpdate() {
		bool touchInput = TouchInputAllowed();
		if (transitioning) {
			UpdateTransition();
			return;
		}
		switch (mode) {
			case CustomCameraMode.Orbit:
			case CustomCameraMode.LimitedOrbit:
				if (orbitTarget == null) { break; }
				if (touchInput) { UpdateOrbitInput(); }
				PlaceAtGoal(true);
				break;
			case CustomCameraMode.ZPanAndZoom:
				if (orbitTarget == null) { break; }
				if (touchInput) { UpdatePanInput(); }
				PlaceAtGoal(true);
				break;
			case CustomCameraMode.AimDownSight:
				PlaceAtGoal(false);
				break;
		}
	}

	/// <summary>
	/// The UI is asked once per touch, on its first frame after it began: by then InputManager has
	/// moved its mouse position, which UIConsumesInput tests, onto the finger.
	/// </summary>
	bool TouchInputAllowed() {
		if (Input.touchCount == 0) {
			touchChecked = false;
			return false;
		}
		if (Input.GetTouch(0).phase == TouchPhase.Began) {
			touchChecked = false;
			return false;
		}
		if (!touchChecked) {
			touchConsumed = UIManager.UIConsumesInput();
			touchChecked = true;
		}
		return inputEnabled && !touchConsumed;
	}

	void UpdateOrbitInput() {
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch(0);
			if (touch.phase != TouchPhase.Moved) { return; }
			orbit.angleY += touch.deltaPosition.x * ORBIT_SPEED;
			orbit.angleX -= touch.deltaPosition.y * ORBIT_SPEED;
		} else if (Input.touchCount == 2) {
			orbit.distance *= GetPinchScale();
		}
		// Orbit turns freely around the vertical; LimitedOrbit keeps the yaw within the limits too.
		orbit.angleX = Mathf.Clamp(orbit.angleX, minimumOrbit.angleX, maximumOrbit.angleX);
		if (mode == CustomCameraMode.LimitedOrbit) {
			orbit.angleY = Mathf.Clamp(orbit.angleY, minimumOrbit.angleY, maximumOrbit.angleY);
		}
		orbit.distance = Mathf.Clamp(orbit.distance, minimumOrbit.distance, maximumOrbit.distance);
	}

	/// <summary>
	/// One finger is left to the mode (AccessoriesManagerMode drags parts with it); two fingers pan
	/// by their mean movement and zoom by their spread.
	/// </summary>
	void UpdatePanInput() {
		if (Input.touchCount != 2) { return; }
		Vector2 move = (Input.GetTouch(0).deltaPosition + Input.GetTouch(1).deltaPosition) * 0.5f;
		panOffset.x -= move.x * PAN_SPEED;
		panOffset.y -= move.y * PAN_SPEED;
		panOffset.z = -Mathf.Clamp(-panOffset.z * GetPinchScale(), minimumOrbit.distance, maximumOrbit.distance);
	}

	/// <summary>
	/// The factor to scale a distance by: below 1 when the fingers spread, so the camera comes closer.
	/// </summary>
	float GetPinchScale() {
		Touch touch0 = Input.GetTouch(0);
		Touch touch1 = Input.GetTouch(1);
		float spread = (touch0.position - touch1.position).magnitude;
		float previousSpread = ((touch0.position - touch0.deltaPosition) - (touch1.position - touch1.deltaPosition)).magnitude;
		if (spread < 1f || previousSpread < 1f) { return 1f; }
		return previousSpread / spread;
	}

	void SetOrbitLimits(OrbitCameraInfo _minimumOrbit, OrbitCameraInfo _maximumOrbit) {
		minimumOrbit = _minimumOrbit;
		if (minimumOrbit == null) {
			minimumOrbit = new OrbitCameraInfo();
			minimumOrbit.angleX = -85f;
			minimumOrbit.angleY = -180f;
			minimumOrbit.distance = 3.937f;
		}
		maximumOrbit = _maximumOrbit;
		if (maximumOrbit == null) {
			maximumOrbit = new OrbitCameraInfo();
			maximumOrbit.angleX = 85f;
			maximumOrbit.angleY = 180f;
			maximumOrbit.distance = 39370f;
		}
	}

	/// <summary>
	/// The pose to be at: around the orbit target when asked for and there is one (from the orbit,
	/// or in ZPanAndZoom the target pose moved by the pan offset), otherwise the target pose, which
	/// follows the target transform if the target came from one.
	/// </summary>
	void GetGoalPose(bool _useOrbitTarget, out Vector3 _position, out Quaternion _rotation) {
		if (_useOrbitTarget && orbitTarget != null) {
			if (mode == CustomCameraMode.ZPanAndZoom) {
				_rotation = targetRotation;
				_position = targetPosition + targetRotation * panOffset;
			} else {
				_rotation = Quaternion.Euler(orbit.angleX, orbit.angleY, 0f);
				_position = orbitTarget.position + orbit.positionOffset - _rotation * Vector3.forward * orbit.distance;
			}
			return;
		}
		if (targetTransform != null) {
			targetPosition = targetTransform.position;
			targetRotation = targetTransform.rotation;
		}
		_position = targetPosition;
		_rotation = targetRotation;
	}

	void PlaceAtGoal(bool _useOrbitTarget) {
		Vector3 position;
		Quaternion rotation;
		GetGoalPose(_useOrbitTarget, out position, out rotation);
		transform.position = position;
		transform.rotation = rotation;
	}

	void StartTransition(string _animation, bool _hasOrbitTarget) {
		transitioning = true;
		transitionToOrbit = _hasOrbitTarget;
		transitionTime = 0f;
		transitionDuration = (_animation == null) ? TRANSITION_TIME : ANIMATION_TRANSITION_TIME;
		transitionStartPosition = transform.position;
		transitionStartRotation = transform.rotation;
		transitionStartFieldOfView = cameraComponent.fieldOfView;
	}

	/// <summary>
	/// Eases from the start pose to the goal pose (worked out each frame, so a moving goal is
	/// followed), then ends with the mode change or the delegate.
	/// </summary>
	void UpdateTransition() {
		transitionTime += Time.deltaTime;
		float t = Mathf.Clamp01(transitionTime / transitionDuration);
		t = t * t * (3f - 2f * t);
		Vector3 position;
		Quaternion rotation;
		GetGoalPose(transitionToOrbit, out position, out rotation);
		transform.position = Vector3.Lerp(transitionStartPosition, position, t);
		transform.rotation = Quaternion.Lerp(transitionStartRotation, rotation, t);
		cameraComponent.fieldOfView = Mathf.Lerp(transitionStartFieldOfView, targetFieldOfView, t);
		if (transitionTime < transitionDuration) { return; }

		transitioning = false;
		if (transitionChangesMode) {
			mode = transitionNextMode;
		}
		TransitionEndedDelegate ended = transitionEnded;
		transitionEnded = null;
		if (ended != null) {
			ended();
		}
	}
}
