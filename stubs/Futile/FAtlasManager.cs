// Stand-in for Futile's FAtlasManager, FAtlas and FAtlasElement (with the studio's patching calls). No image
// files exist: atlas and image loads are recorded by name, and every element name asked for gets a blank
// placeholder element of PLACEHOLDER_SIZE points. Atlas data text (TexturePacker "frames" JSON), when given,
// names the atlas's elements and their sizes.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class FAtlasElement
{
	public string name;
	public FAtlas atlas;
	public int atlasIndex = -1;
	public Vector2 sourceSize;

	public FAtlasElement(string name, Vector2 sourceSize)
	{
		this.name = name;
		this.sourceSize = sourceSize;
	}
}

public class FAtlas
{
	public string name;
	public int index;
	public bool isSingleResolution;
	public List<FAtlasElement> elements = new List<FAtlasElement>();

	public FAtlas(string name, int index)
	{
		this.name = name;
		this.index = index;
	}
}

public class FAtlasManager
{
	public const float PLACEHOLDER_SIZE = 50.0f;

	List<FAtlas> _atlases = new List<FAtlas>();
	Dictionary<string, FAtlasElement> _elementsByName = new Dictionary<string, FAtlasElement>();
	Dictionary<string, FFont> _fontsByName = new Dictionary<string, FFont>();
	int _nextAtlasIndex;

	public FAtlas GetAtlasWithName(string name)
	{
		foreach (FAtlas atlas in _atlases) if (atlas.name == name) return atlas;
		return null;
	}

	public void LoadAtlas(string atlasPath, bool isSingleResolution = false)
	{
		if (GetAtlasWithName(atlasPath) != null) return;
		AddAtlas(CreateAtlas(atlasPath, isSingleResolution), true);
	}

	public void LoadAtlases(params string[] atlasPaths)
	{
		foreach (string atlasPath in atlasPaths) LoadAtlas(atlasPath);
	}

	public void LoadImage(string imagePath)
	{
		if (GetAtlasWithName(imagePath) != null) return;
		FAtlas atlas = new FAtlas(imagePath, _nextAtlasIndex++);
		atlas.isSingleResolution = true;
		atlas.elements.Add(new FAtlasElement(imagePath, new Vector2(PLACEHOLDER_SIZE, PLACEHOLDER_SIZE)));
		AddAtlas(atlas, true);
	}

	// The atlas data sits at the path (plus the resource suffix unless single resolution) in Resources, if at all.
	public FAtlas CreateAtlas(string atlasPath, bool isSingleResolution)
	{
		TextAsset data = Resources.Load(isSingleResolution ? atlasPath : atlasPath + Futile.resourceSuffix) as TextAsset;
		FAtlas atlas = CreateAtlasFromRaw(atlasPath, data == null ? null : data.text, null);
		atlas.isSingleResolution = isSingleResolution;
		return atlas;
	}

	public FAtlas CreateAtlasFromRaw(string name, string atlasData, Texture texture)
	{
		FAtlas atlas = new FAtlas(name, _nextAtlasIndex++);
		if (string.IsNullOrEmpty(atlasData)) return atlas;

		using (JsonDocument document = JsonDocument.Parse(atlasData))
		{
			JsonElement frames;
			if (!document.RootElement.TryGetProperty("frames", out frames) || frames.ValueKind != JsonValueKind.Object) return atlas;
			foreach (JsonProperty frame in frames.EnumerateObject())
			{
				string elementName = frame.Name.EndsWith(".png") ? frame.Name.Substring(0, frame.Name.Length - 4) : frame.Name;
				Vector2 size = new Vector2(PLACEHOLDER_SIZE, PLACEHOLDER_SIZE);
				JsonElement sourceSize;
				if (frame.Value.TryGetProperty("sourceSize", out sourceSize))
				{
					size = new Vector2(sourceSize.GetProperty("w").GetSingle(), sourceSize.GetProperty("h").GetSingle()) * Futile.resourceScaleInverse;
				}
				FAtlasElement element = new FAtlasElement(elementName, size);
				element.atlas = atlas;
				element.atlasIndex = atlas.index;
				atlas.elements.Add(element);
			}
		}
		return atlas;
	}

	public void AddAtlas(FAtlas atlas, bool shouldLoad)
	{
		if (_atlases.Contains(atlas)) return;
		_atlases.Add(atlas);
		foreach (FAtlasElement element in atlas.elements)
		{
			if (!_elementsByName.ContainsKey(element.name)) _elementsByName[element.name] = element;
		}
	}

	// Puts the element in place of the one with its name and hands back the one it replaced.
	public FAtlasElement ReplaceElement(FAtlasElement element)
	{
		FAtlasElement old = GetElementWithName(element.name);
		_elementsByName[element.name] = element;
		return old;
	}

	public void UnloadAtlas(string atlasPath)
	{
		FAtlas atlas = GetAtlasWithName(atlasPath);
		if (atlas == null) return;
		_atlases.Remove(atlas);
		foreach (FAtlasElement element in atlas.elements)
		{
			FAtlasElement current;
			if (_elementsByName.TryGetValue(element.name, out current) && current == element) _elementsByName.Remove(element.name);
		}
	}

	public void UnloadAtlases(params string[] atlasPaths)
	{
		foreach (string atlasPath in atlasPaths) UnloadAtlas(atlasPath);
	}

	public void ActuallyUnloadAtlasOrImage(string path)
	{
		UnloadAtlas(path);
	}

	public FAtlasElement GetElementWithName(string elementName)
	{
		FAtlasElement element;
		if (!_elementsByName.TryGetValue(elementName, out element))
		{
			element = new FAtlasElement(elementName, new Vector2(PLACEHOLDER_SIZE, PLACEHOLDER_SIZE));
			_elementsByName[elementName] = element;
		}
		return element;
	}

	// No font files exist (no config file is read): a font is a name with a size in source pixels (the bitmap's
	// point size); its glyphs have fixed metrics (see FFont). A name never loaded gets a font of the default size.
	public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY, float size = FFont.DEFAULT_SIZE)
	{
		_fontsByName[name] = new FFont(name, elementName, configPath, offsetX, offsetY, size);
	}

	public FFont GetFontWithName(string fontName)
	{
		FFont font;
		if (!_fontsByName.TryGetValue(fontName, out font))
		{
			font = new FFont(fontName, fontName, null, 0, 0, FFont.DEFAULT_SIZE);
			_fontsByName[fontName] = font;
		}
		return font;
	}
}
