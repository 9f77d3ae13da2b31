using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A timeline animation built from a MovieDefinition: one Layer child per layer, each placing
/// its current node from the keyframes. A playing movie is registered with AnimationManager,
/// whose coroutine advances it (guide movies by wall-clock time). Frames count from 0.
/// The bool argument of goTo/play/stop/loop/playOnce* also applies the call to nested movies.
/// </summary>
public class Movie : FContainer {
	public const string LAST_FRAME_LABEL = "movie.last_frame";

	public string name;
	public MovieDefinition definition;
	public LibraryDefinition library;
	public List<Layer> layers;
	public float frameRate;
	public float sizeMultiplier;
	public float extraLayerMultiplier;

	public event LabelPassed labelPassed;
	public event FramePassed framePassed;
	public event StopDelegate onStop;
	public event MovieDelegate onCache;
	public event MovieDelegate onDestroy;

	enum EndAction { None, Cache, Destroy }

	int _frame = 0;
	int _numFrames;
	float _elapsedFrames = 0;
	bool _playing = false;
	bool _looping = true;
	bool _recursive = false;
	int _rangeStart;
	int _rangeEnd;
	EndAction _endAction = EndAction.None;
	bool _isGuide = false;
	Vector2 _anchor = Vector2.zero;

	List<Action<Movie, float>> _colorFunctions = new List<Action<Movie, float>>();
	List<float> _colorFunctionTimes = new List<float>();
	Dictionary<string, Action<Movie, float>> _effectFunctions = new Dictionary<string, Action<Movie, float>>();
	Dictionary<string, float> _effectFunctionTimes = new Dictionary<string, float>();

	/// <summary>
	/// A new movie starts at frame 0, playing and looping the whole timeline.
	/// </summary>
	public Movie(MovieDefinition movie_definition, float frame_rate, LibraryDefinition library_definition,
				float size_multiplier, float extra_layer_multiplier) {
		definition = movie_definition;
		name = definition.name;
		library = library_definition;
		frameRate = frame_rate;
		sizeMultiplier = size_multiplier;
		extraLayerMultiplier = extra_layer_multiplier;
		_numFrames = definition.numFrames;
		_rangeStart = 0;
		_rangeEnd = _numFrames - 1;
		layers = new List<Layer>();
		foreach (LayerDefinition layer_definition in definition.layers) {
			Layer layer = new Layer(this, layer_definition);
			layers.Add(layer);
			AddChild(layer);
		}
		goTo(0);
		play();
	}

	public int frame {
		get { return _frame; }
	}

	public int numFrames {
		get { return _numFrames; }
	}

	public bool isPlaying {
		get { return _playing; }
	}

	/// <summary>
	/// Changing the flag while playing moves the movie between AnimationManager's normal and
	/// guide queues.
	/// </summary>
	public bool isGuide {
		get { return _isGuide; }
		set {
			if (value == _isGuide) {
				return;
			}
			if (_playing) {
				AnimationManager.queueRemoval(this);
			}
			_isGuide = value;
			if (_playing) {
				AnimationManager.queueAddition(this);
			}
		}
	}

	/// <summary>
	/// Offset, in points, added to every layer's position (see AnimationManager.setMoviePivot).
	/// </summary>
	public Vector2 anchor {
		get { return _anchor; }
		set {
			_anchor = value;
			applyFrame();
		}
	}

	/// <summary>
	/// Nested movies shown by this movie's layers.
	/// </summary>
	IEnumerable<Movie> nestedMovies {
		get {
			foreach (Layer layer in layers) {
				foreach (Movie nested in layer.movies) {
					yield return nested;
				}
			}
		}
	}

	public Movie goTo(int frame_number, bool recursive = false) {
		setFrame(frame_number);
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.goTo(frame_number, true);
			}
		}
		return this;
	}

	/// <summary>
	/// An unknown label leaves the playhead where it is.
	/// </summary>
	public Movie goTo(string label, bool recursive = false) {
		int label_frame = getFrameForLabel(label);
		if (label_frame >= 0) {
			setFrame(label_frame);
		}
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.goTo(label, true);
			}
		}
		return this;
	}

	/// <summary>
	/// Plays on from the current frame, keeping the current loop or play-once range.
	/// </summary>
	public Movie play(bool recursive = false) {
		_playing = true;
		AnimationManager.queueAddition(this);
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.play(true);
			}
		}
		return this;
	}

	/// <summary>
	/// onStop fires when a playing movie stops, by this call or at the end of playOnce.
	/// </summary>
	public Movie stop(bool recursive = false) {
		bool was_playing = _playing;
		_playing = false;
		AnimationManager.queueRemoval(this);
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.stop(true);
			}
		}
		if (was_playing && onStop != null) {
			onStop(this, _frame);
		}
		return this;
	}

	public Movie loop(bool recursive = false) {
		setRange(0, _numFrames - 1, true, EndAction.None);
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.loop(true);
			}
		}
		return play();
	}

	/// <summary>
	/// Loops the label's segment: from its frame up to the frame before the next label.
	/// </summary>
	public Movie loop(string label, bool recursive = false) {
		int[] segment = getSegment(label);
		setRange(segment[0], segment[1], true, EndAction.None);
		if (_frame < _rangeStart || _frame > _rangeEnd) {
			setFrame(_rangeStart);
		}
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.loop(true);
			}
		}
		return play();
	}

	/// <summary>
	/// Plays from the current frame to the last frame, then stops.
	/// </summary>
	public Movie playOnce(bool recursive = false) {
		return playOnceAnd(EndAction.None, recursive);
	}

	/// <summary>
	/// Plays the label's segment once from its first frame, then stops.
	/// </summary>
	public Movie playOnce(string label, bool recursive = false) {
		int[] segment = getSegment(label);
		setRange(segment[0], segment[1], false, EndAction.None);
		_recursive = recursive;
		setFrame(_rangeStart);
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.playOnce(true);
			}
		}
		return play();
	}

	/// <summary>
	/// Plays once, then fires onCache and goes back to AnimationManager's pool.
	/// </summary>
	public Movie playOnceThenCache(bool recursive = false) {
		return playOnceAnd(EndAction.Cache, recursive);
	}

	/// <summary>
	/// Plays once, then fires onDestroy and leaves its container.
	/// </summary>
	public Movie playOnceThenDestroy(bool recursive = false) {
		return playOnceAnd(EndAction.Destroy, recursive);
	}

	public void Destroy() {
		stop(true);
		if (onDestroy != null) {
			MovieDelegate handlers = onDestroy;
			onDestroy = null;
			handlers(this);
		}
		RemoveFromContainer();
	}

	Movie playOnceAnd(EndAction end_action, bool recursive) {
		setRange(0, _numFrames - 1, false, end_action);
		_recursive = recursive;
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				nested.playOnce(true);
			}
		}
		return play();
	}

	void setRange(int start, int end, bool looping, EndAction end_action) {
		_rangeStart = start;
		_rangeEnd = end;
		_looping = looping;
		_endAction = end_action;
	}

	void setFrame(int frame_number) {
		_frame = Mathf.Clamp(frame_number, 0, _numFrames - 1);
		_elapsedFrames = 0;
		applyFrame();
	}

	/// <summary>
	/// Moves the playhead by dt seconds at frameRate, firing framePassed and labelPassed for
	/// every frame entered, then places the layers and runs the colour and effect functions.
	/// advanceTime(0) only applies the current frame, and so does any call while the movie is
	/// hidden (a Character's other state movies wait hidden and must send no labels).
	/// </summary>
	public void advanceTime(float dt) {
		if (_playing && dt > 0 && isVisible) {
			_elapsedFrames += dt * frameRate;
			while (_playing && _elapsedFrames >= 1) {
				_elapsedFrames -= 1;
				stepFrame();
			}
		}
		applyFrame();
		if (_colorFunctions.Count > 0) {
			int top = _colorFunctions.Count - 1;
			_colorFunctions[top](this, _colorFunctionTimes[top]);
		}
		if (_effectFunctions.Count > 0) {
			foreach (string key in new List<string>(_effectFunctions.Keys)) {
				if (_effectFunctions.ContainsKey(key)) {
					_effectFunctions[key](this, _effectFunctionTimes[key]);
				}
			}
		}
	}

	void stepFrame() {
		if (_frame >= _rangeEnd) {
			if (!_looping) {
				finish();
				return;
			}
			_frame = _rangeStart;
		} else {
			_frame++;
		}
		int reached = _frame;
		if (framePassed != null) {
			framePassed(this, reached);
		}
		List<string> frame_labels = definition.frameLabels[reached];
		if (frame_labels != null && labelPassed != null) {
			foreach (string label in frame_labels) {
				labelPassed(this, label);
			}
		}
		if (reached == _numFrames - 1 && labelPassed != null) {
			labelPassed(this, LAST_FRAME_LABEL);
		}
		if (_playing && !_looping && _frame == _rangeEnd) {
			finish();
		}
	}

	void finish() {
		EndAction end_action = _endAction;
		applyFrame();
		stop(_recursive);
		if (end_action == EndAction.Cache) {
			// Back to the fresh state, so the pool hands it out looping the whole timeline.
			setRange(0, _numFrames - 1, true, EndAction.None);
			if (onCache != null) {
				MovieDelegate handlers = onCache;
				onCache = null;
				handlers(this);
			}
			AnimationManager.Release(this);
		} else if (end_action == EndAction.Destroy) {
			Destroy();
		}
	}

	void applyFrame() {
		foreach (Layer layer in layers) {
			layer.ApplyFrame(_frame);
		}
	}

	public int getFrameForLabel(string label) {
		int label_frame;
		if (label != null && definition.labels.TryGetValue(label, out label_frame)) {
			return label_frame;
		}
		return -1;
	}

	public int extractFrame(string label) {
		return getFrameForLabel(label);
	}

	/// <summary>
	/// From the label's frame to the frame before the next labelled frame, or the last frame.
	/// An unknown label gives the whole timeline.
	/// </summary>
	int[] getSegment(string label) {
		int start = getFrameForLabel(label);
		if (start < 0) {
			return new int[] { 0, _numFrames - 1 };
		}
		int end = start + 1;
		while (end < _numFrames && definition.frameLabels[end] == null) {
			end++;
		}
		return new int[] { start, end - 1 };
	}

	public Layer GetLayerByName(string layer_name, bool recursive = false) {
		foreach (Layer layer in layers) {
			if (layer.name == layer_name) {
				return layer;
			}
		}
		if (recursive) {
			foreach (Movie nested in nestedMovies) {
				Layer found = nested.GetLayerByName(layer_name, true);
				if (found != null) {
					return found;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Bounds of the visible sprites, in the coordinates of space. Empty when nothing shows.
	/// </summary>
	public Rect getBounds(FNode space, ref Rect rect) {
		float[] extent = new float[] { float.MaxValue, float.MaxValue, float.MinValue, float.MinValue };
		addBounds(space, extent);
		if (extent[0] > extent[2]) {
			rect = new Rect(0, 0, 0, 0);
		} else {
			rect = new Rect(extent[0], extent[1], extent[2] - extent[0], extent[3] - extent[1]);
		}
		return rect;
	}

	void addBounds(FNode space, float[] extent) {
		foreach (Layer layer in layers) {
			if (!layer.isVisible || layer.currentNode == null || !layer.currentNode.isVisible) {
				continue;
			}
			FNode node = layer.currentNode;
			if (node is Movie) {
				(node as Movie).addBounds(space, extent);
			} else if (node is FSprite) {
				Rect local = (node as FSprite).localRect;
				Vector2[] corners = new Vector2[] {
					new Vector2(local.xMin, local.yMin), new Vector2(local.xMax, local.yMin),
					new Vector2(local.xMin, local.yMax), new Vector2(local.xMax, local.yMax)
				};
				foreach (Vector2 corner in corners) {
					Vector2 p = node.LocalToOther(corner, space);
					extent[0] = Mathf.Min(extent[0], p.x);
					extent[1] = Mathf.Min(extent[1], p.y);
					extent[2] = Mathf.Max(extent[2], p.x);
					extent[3] = Mathf.Max(extent[3], p.y);
				}
			}
		}
	}

	public void SetColor(Color color) {
		foreach (Layer layer in layers) {
			layer.SetColor(color);
		}
	}

	/// <summary>
	/// Colour functions form a stack: each frame only the top one runs, with the movie and the
	/// Time.time at which it was pushed.
	/// </summary>
	public void AddColorFunction(Action<Movie, float> color_function) {
		_colorFunctions.Add(color_function);
		_colorFunctionTimes.Add(Time.time);
	}

	public void PopColorFunction() {
		if (_colorFunctions.Count > 0) {
			_colorFunctions.RemoveAt(_colorFunctions.Count - 1);
			_colorFunctionTimes.RemoveAt(_colorFunctionTimes.Count - 1);
		}
	}

	public void ClearColorFunctions() {
		_colorFunctions.Clear();
		_colorFunctionTimes.Clear();
	}

	/// <summary>
	/// Effect functions run every frame, each with the Time.time at which it was added; adding
	/// a key again replaces its function.
	/// </summary>
	public void AddEffectFunction(string key, Action<Movie, float> effect_function) {
		_effectFunctions[key] = effect_function;
		_effectFunctionTimes[key] = Time.time;
	}

	public void ClearEffectFunctions() {
		_effectFunctions.Clear();
		_effectFunctionTimes.Clear();
	}
}
