using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

/**
 * A container built from a layout (metadata). The layout text is registered under its
 * metadata name; a name that is not registered yet is read from the Resources text
 * "Layouts/<name>". Every node made from the layout carries its element name in data,
 * and is published by that name in the dictionary of its kind. positions holds the
 * position of every element relative to this container.
 *
 * Layout: {"w":rootWidth,"h":rootHeight,"c":[nodes]}, each node {"k":kind,"n":name,...}
 * with kind img, btn, lbl, tgl (a button per state in "st"), box (children in "c") or
 * rect (a placeholder "w" by "h"); "x","y" place it in its parent, "s" scales it and "v":0
 * hides it.
 */
public class MetaContainer : FContainer {

	public const string LAYOUT_PATH = "Layouts/";
	public const string DEFAULT_FONT = "KTF-Roadbrush";

	public Dictionary<string, FSprite> images = new Dictionary<string, FSprite>();
	public Dictionary<string, FButton> buttons = new Dictionary<string, FButton>();
	public Dictionary<string, FLabel> labels = new Dictionary<string, FLabel>();
	public Dictionary<string, FContainer> containers = new Dictionary<string, FContainer>();
	public Dictionary<string, FToggle> toggles = new Dictionary<string, FToggle>();
	public Dictionary<string, Vector2> positions = new Dictionary<string, Vector2>();
	public Dictionary<string, Rect> placeholders = new Dictionary<string, Rect>();
	public Dictionary<string, FSprite> progress = new Dictionary<string, FSprite>();
	// Stays null until the first animation guide is added.
	public Dictionary<string, GameScreenAnimation> animations;

	private float _rootWidth;
	private float _rootHeight;

	public float rootWidth { get { return _rootWidth; } }
	public float rootHeight { get { return _rootHeight; } }

	private static Dictionary<string, string> metadata = new Dictionary<string, string>();

	/** 
	 * Creates an empty container to be filled by hand.
	 */
	public MetaContainer()
	{
	}

	/** 
	 * Creates the container from the layout registered under metadataName.
	 * Every caller passes false for flag; the layouts hold a single resolution.
	 */
	public MetaContainer(string metadataName, bool flag)
	{
		string text = GetMetadata(metadataName);
		if( text == null ) {
			throw new FutileException("No layout for metadata " + metadataName);
		}
		Dictionary<string, object> root = Json.Deserialize(text) as Dictionary<string, object>;
		if( root == null ) {
			throw new FutileException("Unreadable layout for metadata " + metadataName);
		}
		_rootWidth = GetFloat(root, "w", 0);
		_rootHeight = GetFloat(root, "h", 0);
		Build(this, GetList(root, "c"), Vector2.zero, 1);
	}

	private void Build(FContainer parent, List<object> nodes, Vector2 origin, float originScale)
	{
		if( nodes == null ) { return; }
		foreach( object item in nodes ) {
			Dictionary<string, object> node = (Dictionary<string, object>)item;
			string kind = (string)node["k"];
			string name = (string)node["n"];
			float x = GetFloat(node, "x", 0);
			float y = GetFloat(node, "y", 0);
			float scale = GetFloat(node, "s", 1);
			Vector2 position = origin + new Vector2(x, y) * originScale;
			positions[name] = position;

			FNode made;
			switch( kind ) {
				case "img":
					FSprite sprite = new FSprite(GetString(node, "e", name));
					images[name] = sprite;
					made = sprite;
					break;
				case "btn":
					string up = GetString(node, "e", name);
					FButton button = new FButton(up, GetString(node, "d", up));
					buttons[name] = button;
					made = button;
					break;
				case "lbl":
					FLabel label = new FLabel(GetString(node, "f", DEFAULT_FONT), GetString(node, "tx", string.Empty));
					labels[name] = label;
					made = label;
					break;
				case "tgl":
					FToggle toggle = MakeToggle(name, GetString(node, "e", name), (List<object>)node["st"]);
					toggles[name] = toggle;
					made = toggle;
					break;
				case "box":
					FContainer box = new FContainer();
					containers[name] = box;
					made = box;
					break;
				case "rect":
					// A placeholder is only a rectangle centred on its position.
					float width = GetFloat(node, "w", 0) * originScale;
					float height = GetFloat(node, "h", 0) * originScale;
					placeholders[name] = new Rect(position.x - width/2, position.y - height/2, width, height);
					continue;
				default:
					throw new FutileException("Unknown layout kind " + kind + " for " + name);
			}
			made.data = name;
			made.x = x;
			made.y = y;
			if( scale != 1 ) {
				made.scale = scale;
			}
			made.isVisible = GetFloat(node, "v", 1) != 0;
			parent.AddChild(made);
			if( kind == "box" ) {
				Build((FContainer)made, GetList(node, "c"), position, originScale * scale);
			}
		}
	}

	private FToggle MakeToggle(string name, string elementPrefix, List<object> states)
	{
		FToggle toggle = new FToggle();
		foreach( object state in states ) {
			FButton button = new FButton(elementPrefix + "_" + state);
			button.data = name + "_" + state;
			toggle.addState((string)state, button);
			toggle.AddChild(button);
		}
		// The toggle starts in its first state.
		toggle.finalize();
		return toggle;
	}

	private static float GetFloat(Dictionary<string, object> node, string key, float defaultValue)
	{
		object value;
		if( !node.TryGetValue(key, out value) || value == null ) { return defaultValue; }
		return Convert.ToSingle(value);
	}

	private static List<object> GetList(Dictionary<string, object> node, string key)
	{
		object value;
		node.TryGetValue(key, out value);
		return value as List<object>;
	}

	private static string GetString(Dictionary<string, object> node, string key, string defaultValue)
	{
		object value;
		if( !node.TryGetValue(key, out value) || value == null ) { return defaultValue; }
		return (string)value;
	}

	/**
	 * Replaces the layout image with a bar of the same element at its place and registers it
	 * as progress[key]. A wipe bar is an FWipeSprite; otherwise the bar is anchored at its left
	 * edge and filled by its scaleX (the animation guides shift bars left by half their width).
	 */
	public FSprite AddProgressBar(string key, string layoutImageName, bool wipe)
	{
		FSprite image = images[layoutImageName];
		FSprite bar = wipe ? new FWipeSprite(image.element.name) : new FSprite(image.element.name);
		if( !wipe ) {
			bar.anchorX = 0;
		}
		bar.data = layoutImageName;
		bar.SetPosition(image.GetPosition());
		bar.scaleX = image.scaleX;
		bar.scaleY = image.scaleY;
		FContainer parent = image.container;
		parent.AddChildAtIndex(bar, parent.IndexOf(image));
		image.RemoveFromContainer();
		images[layoutImageName] = bar;
		progress[key] = bar;
		return bar;
	}

	/**
	 * Adds a guide animation under a key: a movie whose layers drive the containers of the
	 * same name (see GameScreenAnimation).
	 */
	public virtual GameScreenAnimation AddAnimationGuide(string animation_key, string animation_name, 
	                                                     string position_frame = "position", string animation_frame = "animation")
	{
		if( animations == null ) {
			animations = new Dictionary<string, GameScreenAnimation>();
		}
		GameScreenAnimation gsa = new GameScreenAnimation(this, animation_name, position_frame, animation_frame);
		animations[animation_key] = gsa;
		return gsa;
	}

	/**
	 * Plays the "exit" guide once and calls the handler when it has played.
	 */
	public virtual void ExitAnd(AnimationCompleteDelegate handler)
	{
		if( animations == null || !animations.ContainsKey("exit") ) {
			if( handler != null ) { handler(); }
			return;
		}
		// Other guides stop first, so only the exit drives the containers.
		foreach( GameScreenAnimation gsAnim in animations.Values ) {
			gsAnim.stop();
		}
		GameScreenAnimation exit = animations["exit"];
		exit.prep();
		StopDelegate stopped = null;
		stopped = delegate(Movie movie, int frame) {
			movie.onStop -= stopped;
			if( handler != null ) { handler(); }
		};
		exit.animation.onStop += stopped;
		exit.playOnce();
	}

	public void setText(string key, string text)
	{
		labels[key].text = text;
	}

	/**
	 * Registers a bitmap font under fontName, so layouts and FLabel can use that name.
	 * size is the size the font's glyphs were drawn at.
	 */
	public static void loadFont(string fontName, int size, string futileFontName, string configPath, int offsetX, int offsetY)
	{
		Futile.atlasManager.LoadFont(fontName, futileFontName, configPath, offsetX, offsetY, size);
	}

	/**
	 * The text of a Resources text asset, or null when there is none.
	 */
	public static string LoadMetadataFromFile(string resourcePath)
	{
		TextAsset asset = Resources.Load(resourcePath, typeof(TextAsset)) as TextAsset;
		return asset != null ? asset.text : null;
	}

	/**
	 * Registers metadataText under metadataName and returns the text it replaces.
	 */
	public static string ReplaceMetadata(string metadataName, string metadataText)
	{
		string old = GetMetadata(metadataName);
		metadata[metadataName] = metadataText;
		return old;
	}

	private static string GetMetadata(string metadataName)
	{
		string text;
		if( !metadata.TryGetValue(metadataName, out text) || text == null ) {
			text = LoadMetadataFromFile(LAYOUT_PATH + metadataName);
			metadata[metadataName] = text;
		}
		return text;
	}
}
