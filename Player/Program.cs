// The start: builds the scene the game's code looks up, sets what a Unity scene would preset,
// runs the frames and reads a user's commands (one a line) from standard input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public static class GamePlayer
{
	/// <summary>The objects the code finds by name, the main camera with what it reads, and the managers.</summary>
	public static GameObject BuildScene(string _gunType = "AR15", string _gunRootCategory = "LowerReceiver")
	{
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		// The world is in inches: the clip planes are Unity's defaults (0.3 and 1000) taken as metres.
		Camera camera = mainCamera.AddComponent<Camera>();
		camera.nearClipPlane = 11.811f;
		camera.farClipPlane = 39370f;
		mainCamera.AddComponent<AudioSource>();
		mainCamera.AddComponent<CustomCamera>();
		// The screenshot camera carries the same effects: PhotoMode copies their state onto it.
		GameObject ssCamera = new GameObject("SS_Camera");
		ssCamera.AddComponent<Camera>().enabled = false;
		foreach (Type effect in new Type[] { typeof(Antialiasing), typeof(BloomAndFlares), typeof(ColorCorrectionCurves), typeof(ContrastEnhance),
			typeof(DepthOfField), typeof(Fisheye), typeof(Grayscale), typeof(NoiseAndGrain), typeof(ScreenSpaceAmbientOcclusion),
			typeof(SepiaTone), typeof(VignetteAndChromaticAberration) })
		{
			mainCamera.AddComponent(effect);
			ssCamera.AddComponent(effect);
		}
		GameObject directional = new GameObject("CameraDirectional");
		directional.AddComponent<Light>();
		directional.transform.parent = mainCamera.transform;

		new GameObject("LowResLight").AddComponent<Light>().enabled = false;
		new GameObject("Room_Node");

		GameObject root = new GameObject("Gunstruction");
		// On the scene root: a tap's ray is tested against the colliders below it (the explode buttons).
		root.AddComponent<InputManager>();
		new GameObject("PartInfoNode").transform.parent = root.transform;
		GameObject floatArea = new GameObject("AccessoriesFloatArea");
		floatArea.transform.parent = root.transform;
		GameObject groups = new GameObject("AccessoriesGroups");
		groups.transform.parent = floatArea.transform;
		// Where a new accessory appears: in the accessories manager's upper parts area, clear of the gun.
		GameObject spawn = new GameObject("Default");
		spawn.transform.parent = groups.transform;
		spawn.transform.localPosition = new Vector3(0, 51.181f, 4.724f);

		// Inactive until its serialized values are set, as a scene's objects wake after loading.
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<WebUtils>().target = WebUtils.WebLocation.Intranet_Testing;
		SceneManager scene = managers.AddComponent<SceneManager>();
		scene.gunType = _gunType;
		scene.gunRootCategory = _gunRootCategory;
		managers.AddComponent<ModeManager>();
		managers.AddComponent<UIManager>();
		managers.AddComponent<CameraManager>();
		managers.SetActive(true);
		return managers;
	}

	public static void Main()
	{
		BuildScene();
		Run(Console.In, Console.Out);
	}

	/// <summary>Runs the commands until quit or the end of input.</summary>
	public static void Run(TextReader _input, TextWriter _output)
	{
		string line;
		while ((line = _input.ReadLine()) != null)
		{
			if (!Execute(line.Trim(), _output))
				return;
		}
	}

	/// <summary>Returns false on quit.</summary>
	public static bool Execute(string _line, TextWriter _output)
	{
		if (_line.Length == 0 || _line.StartsWith("#"))
			return true;
		string[] words = _line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : "";
		float[] n = Numbers(rest);
		switch (words[0])
		{
			case "tap": Touch(n[0], n[1], n[0], n[1], 0); break;
			case "drag": Touch(n[0], n[1], n[2], n[3], 8); break;
			case "press":
				GUI.DrawnControl control = GUI.Drawn.Find(c => c.Text == rest || c.Image == rest);
				if (control == null)
					_output.WriteLine("press: nothing drawn as '" + rest + "'");
				else
					Touch(control.Rect.center.x, control.Rect.center.y, control.Rect.center.x, control.Rect.center.y, 0);
				break;
			case "type": foreach (char c in rest) { Input.HostType(c.ToString()); Engine.Step(); } break;	// a character a frame, as a keyboard gives them
			case "key": Input.HostKey((KeyCode)Enum.Parse(typeof(KeyCode), rest)); Engine.Step(); break;
			case "frames":
				for (int i = 0; i < (int)n[0]; ++i)
					Engine.Step();
				break;
			case "screen": Screen_(_output); break;
			case "quit": return false;
			default: _output.WriteLine("unknown command: " + _line); break;
		}
		return true;
	}

	static float[] Numbers(string _text)
	{
		string[] parts = _text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float[] numbers = new float[4];
		for (int i = 0; i < parts.Length && i < 4; ++i)
			float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);
		return numbers;
	}

	/// <summary>A touch from one point to another: it begins on one frame, moves over the given steps and ends on the next.</summary>
	static void Touch(float _x1, float _y1, float _x2, float _y2, int _steps)
	{
		Input.HostTouch(TouchPhase.Began, _x1, _y1);
		Engine.Step();
		for (int i = 1; i <= _steps; ++i)
		{
			Input.HostTouch(TouchPhase.Moved, _x1 + (_x2 - _x1) * i / _steps, _y1 + (_y2 - _y1) * i / _steps);
			Engine.Step();
		}
		Input.HostTouch(TouchPhase.Ended, _x2, _y2);
		Engine.Step();
	}

	/// <summary>What the last frame drew, then each object in view that has a collider, at its screen point.</summary>
	static void Screen_(TextWriter _output)
	{
		_output.WriteLine("-- screen --");
		foreach (GUI.DrawnControl c in GUI.Drawn)
		{
			_output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} [{1:0},{2:0} {3:0}x{4:0}] \"{5}\"{6}",
				c.Kind, c.Rect.x, c.Rect.y, c.Rect.width, c.Rect.height, c.Text, string.IsNullOrEmpty(c.Image) ? "" : " image=" + c.Image));
		}
		Camera camera = Camera.main;
		if (camera == null)
			return;
		foreach (GameObject go in Engine.AllGameObjects)
		{
			Collider collider = go.GetComponent<Collider>();
			if (collider == null || !collider.enabled || !go.activeInHierarchy)
				continue;
			Vector3 point = camera.WorldToScreenPoint(collider.bounds.center);
			if (point.z <= 0 || point.x < 0 || point.y < 0 || point.x > Screen.width || point.y > Screen.height)
				continue;
			_output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Object {0} at {1:0} {2:0}", go.name, point.x, Screen.height - point.y));
		}
	}
}
