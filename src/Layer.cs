using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One layer of a Movie: a container holding the node of the symbol its keyframe shows (a
/// sprite, a nested movie, or an empty container for a keyframe without ref). Each frame the
/// movie places currentNode from the keyframes. A caller may set currentNode to a node of its
/// own (a guide movie drives a screen container this way); the layer then moves that node and
/// leaves its place in the display tree alone.
/// </summary>
public class Layer : FContainer {
	public string name;
	public Movie movie;
	public LayerDefinition definition;
	public List<Movie> movies = new List<Movie>();

	Dictionary<string, FNode> _nodes = new Dictionary<string, FNode>();
	FNode _currentNode;
	bool _isExternal = false;
	Color _color = Color.white;

	public Layer(Movie owner, LayerDefinition layer_definition) {
		movie = owner;
		definition = layer_definition;
		name = definition.name;
		foreach (Keyframe keyframe in definition.keyframes) {
			if (!_nodes.ContainsKey(keyframe.symbol)) {
				FNode node = CreateNode(keyframe.symbol);
				node.isVisible = false;
				_nodes[keyframe.symbol] = node;
				if (node is Movie) {
					movies.Add(node as Movie);
				}
			}
		}
		if (definition.keyframes.Count > 0) {
			_currentNode = _nodes[definition.keyframes[0].symbol];
		} else {
			_currentNode = new FContainer();
		}
		AddChild(_currentNode);
	}

	/// <summary>
	/// A symbol names a movie of the same library (nested), a symbol of the library (its
	/// image), or else an atlas element directly. A nested movie takes the extra-layer
	/// multiplier once, through this layer's scale.
	/// </summary>
	FNode CreateNode(string symbol) {
		if (symbol == Keyframe.NO_REF_DEFAULT_STRING) {
			return new FContainer();
		}
		LibraryDefinition library = movie.library;
		if (library.movies.ContainsKey(symbol)) {
			return new Movie(library.movies[symbol], library.frameRate, library, movie.sizeMultiplier, 1f);
		}
		SymbolDefinition symbol_definition;
		if (library.symbols.TryGetValue(symbol, out symbol_definition)) {
			return new FSprite(symbol_definition.image);
		}
		return new FSprite(symbol);
	}

	public FNode currentNode {
		get { return _currentNode; }
		set {
			if (!_isExternal && _currentNode != null && _currentNode.container == this) {
				RemoveChild(_currentNode);
			}
			_currentNode = value;
			_isExternal = true;
		}
	}

	/// <summary>
	/// The nested movie this layer shows, or null when it shows no movie.
	/// </summary>
	public Movie GetLayerAsMovie() {
		if (_currentNode is Movie) {
			return _currentNode as Movie;
		}
		if (movies.Count > 0) {
			return movies[0];
		}
		return null;
	}

	public Color GetColor() {
		return _color;
	}

	public void SetColor(Color color) {
		_color = color;
		foreach (FNode node in _nodes.Values) {
			if (node is FSprite) {
				(node as FSprite).color = color;
			} else if (node is Movie) {
				(node as Movie).SetColor(color);
			}
		}
	}

	/// <summary>
	/// Places currentNode for the frame: loc scaled by the movie's size multiplier (y points
	/// down in the data), scale by the extra-layer multiplier, skew as rotation, alpha, and the
	/// pivot; values are tweened toward the next keyframe with its ease. Past the last keyframe
	/// the layer's own node is hidden.
	/// </summary>
	public void ApplyFrame(int frame) {
		int index = definition.KeyframeIndexAt(frame);
		if (index < 0) {
			if (!_isExternal && _currentNode != null) {
				_currentNode.isVisible = false;
			}
			return;
		}
		Keyframe keyframe = definition.keyframes[index];
		bool has_ref = keyframe.symbol != Keyframe.NO_REF_DEFAULT_STRING;
		FNode node;
		if (_isExternal) {
			node = _currentNode;
			if (node == null) {
				return;
			}
		} else {
			node = _nodes[keyframe.symbol];
			if (node != _currentNode) {
				if (_currentNode != null) {
					_currentNode.isVisible = false;
					RemoveChild(_currentNode);
				}
				AddChild(node);
				_currentNode = node;
			}
			node.isVisible = has_ref;
		}

		float loc_x = keyframe.locX;
		float loc_y = keyframe.locY;
		float scale_x = keyframe.scaleX;
		float scale_y = keyframe.scaleY;
		float skew_x = keyframe.skewX;
		float alpha = keyframe.alpha;
		if (keyframe.tweened && index + 1 < definition.keyframes.Count && frame > keyframe.index && keyframe.duration > 0) {
			Keyframe next = definition.keyframes[index + 1];
			float t = Ease((frame - keyframe.index) / (float)keyframe.duration, keyframe.ease);
			loc_x += (next.locX - loc_x) * t;
			loc_y += (next.locY - loc_y) * t;
			scale_x += (next.scaleX - scale_x) * t;
			scale_y += (next.scaleY - scale_y) * t;
			skew_x += (next.skewX - skew_x) * t;
			if (next.symbol != Keyframe.NO_REF_DEFAULT_STRING) {
				alpha += (next.alpha - alpha) * t;
			}
		}

		node.x = loc_x * movie.sizeMultiplier + movie.anchor.x;
		node.y = -loc_y * movie.sizeMultiplier + movie.anchor.y;
		node.scaleX = scale_x * movie.extraLayerMultiplier;
		node.scaleY = scale_y * movie.extraLayerMultiplier;
		node.rotation = skew_x * Mathf.Rad2Deg;
		if (has_ref) {
			node.alpha = alpha;
		}
		if (_isExternal) {
			return;
		}

		float pivot_x = keyframe.pivotX;
		float pivot_y = keyframe.pivotY;
		SymbolDefinition symbol_definition;
		if (pivot_x == 0 && pivot_y == 0 && movie.library.symbols.TryGetValue(keyframe.symbol, out symbol_definition)) {
			pivot_x = symbol_definition.origin_x;
			pivot_y = symbol_definition.origin_y;
		}
		if (pivot_x != 0 || pivot_y != 0) {
			if (node is FSprite) {
				AnimationManager.setPivot(node as FSprite, pivot_x, pivot_y);
			} else if (node is Movie) {
				AnimationManager.setMoviePivot(node as Movie, pivot_x, pivot_y);
			}
		}
	}

	/// <summary>
	/// ease runs from -1 (ease in) through 0 (linear) to 1 (ease out).
	/// </summary>
	static float Ease(float t, float ease) {
		if (ease == 0) {
			return t;
		}
		float eased = ease < 0 ? t * t : t * (2 - t);
		return t + Mathf.Abs(ease) * (eased - t);
	}
}
