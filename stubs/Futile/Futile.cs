// Stand-in for the Futile 2D framework's Futile behaviour (with FutileParams, FResolutionLevel, FScreen,
// FutileException): picks the resolution level for the screen, holds the stages, and runs the per-frame
// update (touch dispatch, SignalUpdate, ListenForUpdate callbacks) from UnityEngine.PlayerLoop. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Futile : MonoBehaviour
{
	public delegate void FutileUpdateDelegate();

	static Futile _instance;

	public static FAtlasManager atlasManager = new FAtlasManager();
	public static FTouchManager touchManager = new FTouchManager();
	public static FScreen screen = new FScreen();
	static FStage _stage;

	public static float displayScale = 1.0f;
	public static float displayScaleInverse = 1.0f;
	public static float resourceScale = 1.0f;
	public static float resourceScaleInverse = 1.0f;
	public static string resourceSuffix = "";

	internal static List<FStage> stages = new List<FStage>();
	internal static List<FNode> updateNodes = new List<FNode>();

	public event FutileUpdateDelegate SignalUpdate;

	public Camera camera;
	public bool shouldTrackNodesInRXProfiler;

	// The behaviour lives on its own GameObject, made on first use; its frame update runs at engine order 100
	// (after the host's input, before GoKit at 200 and the behaviours' Update).
	public static Futile instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject holder = new GameObject("Futile");
				_instance = holder.AddComponent<Futile>();
				_stage = new FStage("Futile.stage");
				AddStage(_stage);
				PlayerLoop.AddEngineUpdate(100, _instance.EngineUpdate);
			}
			return _instance;
		}
	}

	// The main stage, made with the instance.
	public static FStage stage
	{
		get { return instance != null ? _stage : null; }
	}

	public void Init(FutileParams futileParams)
	{
		int pixelWidth = Screen.width;
		int pixelHeight = Screen.height;
		float length = Mathf.Max(pixelWidth, pixelHeight);

		// The smallest level at least as long as the screen; else the longest level.
		FResolutionLevel chosen = null;
		foreach (FResolutionLevel level in futileParams.resLevels)
		{
			if (level.maxLength >= length && (chosen == null || level.maxLength < chosen.maxLength)) chosen = level;
		}
		foreach (FResolutionLevel level in futileParams.resLevels)
		{
			if (chosen == null || (chosen.maxLength < length && level.maxLength > chosen.maxLength)) chosen = level;
		}
		if (chosen == null) chosen = new FResolutionLevel(length, length, 1.0f, 1.0f, "");

		// Screens between levels keep the level's size in points.
		displayScale = chosen.displayScale * length / chosen.maxLength;
		displayScaleInverse = 1.0f / displayScale;
		resourceScale = chosen.resourceScale;
		resourceScaleInverse = 1.0f / resourceScale;
		resourceSuffix = chosen.resourceSuffix;

		screen = new FScreen();
		screen.Setup(pixelWidth, pixelHeight, futileParams.origin);

		if (camera == null)
		{
			camera = new GameObject("Futile Camera").AddComponent<Camera>();
		}
		camera.orthographic = true;
		camera.orthographicSize = screen.pixelHeight / 2.0f * displayScaleInverse;
		camera.backgroundColor = futileParams.backgroundColor;
	}

	public static void AddStage(FStage stageToAdd)
	{
		if (!stages.Contains(stageToAdd)) stages.Add(stageToAdd);
	}

	public static void RemoveStage(FStage stageToRemove)
	{
		stages.Remove(stageToRemove);
	}

	// One frame: touches, then SignalUpdate, then the nodes that listen for updates while on stage.
	void EngineUpdate()
	{
		touchManager.Update(FTouchManager.ReadInputTouches());

		if (SignalUpdate != null) SignalUpdate();

		FNode[] listeners = updateNodes.ToArray();
		foreach (FNode node in listeners)
		{
			node.CallUpdate();
		}
	}
}

public class FutileParams
{
	public List<FResolutionLevel> resLevels = new List<FResolutionLevel>();
	public Vector2 origin = new Vector2(0.5f, 0.5f);
	public Color backgroundColor = Color.black;
	public bool supportsLandscapeLeft;
	public bool supportsLandscapeRight;
	public bool supportsPortrait;
	public bool supportsPortraitUpsideDown;

	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown)
	{
		this.supportsLandscapeLeft = supportsLandscapeLeft;
		this.supportsLandscapeRight = supportsLandscapeRight;
		this.supportsPortrait = supportsPortrait;
		this.supportsPortraitUpsideDown = supportsPortraitUpsideDown;
	}

	public FResolutionLevel AddResolutionLevel(float width, float height, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel(width, height, displayScale, resourceScale, resourceSuffix);
		resLevels.Add(level);
		return level;
	}
}

public class FResolutionLevel
{
	public float width;
	public float height;
	public float maxLength;
	public float displayScale;
	public float resourceScale;
	public string resourceSuffix;

	public FResolutionLevel(float width, float height, float displayScale, float resourceScale, string resourceSuffix)
	{
		this.width = width;
		this.height = height;
		this.maxLength = Mathf.Max(width, height);
		this.displayScale = displayScale;
		this.resourceScale = resourceScale;
		this.resourceSuffix = resourceSuffix;
	}
}

// Screen sizes in points (pixels / displayScale). The widescreen area is the part of the screen with the
// 640x1136 phone's proportions, centred; on that phone it is the whole screen.
public class FScreen
{
	public float pixelWidth;
	public float pixelHeight;
	public float width;
	public float height;
	public float halfWidth;
	public float halfHeight;
	public float aspect;
	public float widescreenWidth;
	public float widescreenHeight;
	public float widescreenHalfWidth;
	public float widescreenHalfHeight;
	public Vector2 origin = new Vector2(0.5f, 0.5f);

	internal void Setup(float pixelWidth, float pixelHeight, Vector2 origin)
	{
		this.pixelWidth = pixelWidth;
		this.pixelHeight = pixelHeight;
		this.origin = origin;
		width = pixelWidth * Futile.displayScaleInverse;
		height = pixelHeight * Futile.displayScaleInverse;
		halfWidth = width / 2.0f;
		halfHeight = height / 2.0f;
		aspect = width / height;
		widescreenWidth = Mathf.Min(width, height * 640f / 1136f);
		widescreenHeight = Mathf.Min(height, width * 1136f / 640f);
		widescreenHalfWidth = widescreenWidth / 2.0f;
		widescreenHalfHeight = widescreenHeight / 2.0f;
	}

	// Screen pixels (origin bottom-left) to stage points (origin at the screen's origin point, normally its centre).
	public Vector2 ScreenToStage(Vector2 pixels)
	{
		return new Vector2(pixels.x * Futile.displayScaleInverse - width * origin.x, pixels.y * Futile.displayScaleInverse - height * origin.y);
	}
}

public class FutileException : Exception
{
	public FutileException(string message) : base(message)
	{
	}
}
