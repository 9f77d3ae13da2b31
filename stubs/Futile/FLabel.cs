// Stand-in for Futile's FLabel, FFont and FLetterQuad. No font files exist: a font (FAtlasManager.LoadFont)
// has fixed glyph metrics: its line height is its size in source pixels over the resource scale, and every
// glyph advances half the line height. A label's text size is measured from its font; lines (FLetterQuadLine,
// in src) split at '\n'. Nothing is drawn.
using UnityEngine;

public class FLetterQuad
{
	public char character;
	public Rect rect;
}

public class FFont
{
	public const float DEFAULT_SIZE = 64.0f;
	public const float GLYPH_ADVANCE = 0.5f;

	public string name;
	public string elementName;
	public string configPath;
	public float offsetX;
	public float offsetY;
	public float size;

	public FFont(string name, string elementName, string configPath, float offsetX, float offsetY, float size)
	{
		this.name = name;
		this.elementName = elementName;
		this.configPath = configPath;
		this.offsetX = offsetX;
		this.offsetY = offsetY;
		this.size = size;
	}

	public float lineHeight { get { return size * Futile.resourceScaleInverse; } }

	// Lines top to bottom, each starting at x 0 with its top at y 0 minus the lines above it.
	public FLetterQuadLine[] GetQuadLinesForText(string text)
	{
		string[] lines = (text ?? "").Split('\n');
		FLetterQuadLine[] result = new FLetterQuadLine[lines.Length];
		float lineHeight = this.lineHeight;
		float advance = lineHeight * GLYPH_ADVANCE;
		for (int l = 0; l < lines.Length; l++)
		{
			FLetterQuadLine line = new FLetterQuadLine();
			line.letterCount = lines[l].Length;
			line.quads = new FLetterQuad[line.letterCount];
			float top = offsetY - l * lineHeight;
			for (int c = 0; c < line.letterCount; c++)
			{
				line.quads[c] = new FLetterQuad();
				line.quads[c].character = lines[l][c];
				line.quads[c].rect = new Rect(offsetX + c * advance, top - lineHeight, advance, lineHeight);
			}
			line.bounds = new Rect(offsetX, top - lineHeight, line.letterCount * advance, lineHeight);
			result[l] = line;
		}
		return result;
	}
}

public class FLabel : FNode
{
	FFont _font;
	string _text;
	Color _color = Color.white;
	FLabelAlignment _alignment = FLabelAlignment.Center;
	float _anchorX = 0.5f;
	float _anchorY = 0.5f;
	FLetterQuadLine[] _lines;
	Rect _textRect;

	public FLabel(string fontName, string text)
	{
		_font = Futile.atlasManager.GetFontWithName(fontName);
		this.text = text;
	}

	public FFont font { get { return _font; } }
	public FLetterQuadLine[] letterQuadLines { get { return _lines; } }
	public Color color { get { return _color; } set { _color = value; } }

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; Measure(); }
	}

	public FLabelAlignment alignment
	{
		get { return _alignment; }
		set { _alignment = value; Measure(); }
	}

	public float anchorX { get { return _anchorX; } set { _anchorX = value; Measure(); } }
	public float anchorY { get { return _anchorY; } set { _anchorY = value; Measure(); } }

	// The text's rect in the label's own (unscaled) space: left, centred or right of x 0 by the alignment
	// (Custom uses anchorX), centred vertically by anchorY.
	public Rect textRect { get { return _textRect; } }

	void Measure()
	{
		_lines = _font.GetQuadLinesForText(_text);
		float width = 0;
		foreach (FLetterQuadLine line in _lines) width = Mathf.Max(width, line.bounds.width);
		float height = _lines.Length * _font.lineHeight;
		float anchor = _alignment == FLabelAlignment.Left ? 0.0f : _alignment == FLabelAlignment.Right ? 1.0f : _alignment == FLabelAlignment.Center ? 0.5f : _anchorX;
		_textRect = new Rect(-anchor * width, -_anchorY * height, width, height);
	}
}
