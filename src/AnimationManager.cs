/*
 * Loads animation libraries from JSON resources into AnimationSet objects, builds Movie instances
 * from them, keeps released movies in per-name pools, and advances registered movies from one
 * coroutine. init hands over the MonoBehaviour that play() starts that coroutine on. queueAddition
 * and queueRemoval only edit queues, which the coroutine applies at the top of each pass before it
 * enumerates the active sets. Ordinary movies advance by Unity's frame delta, while guide movies
 * advance by the wall-clock time between passes. Keyframe turns one keyframe dictionary into
 * fields, filling defaults for absent keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimationManager {
	public static MonoBehaviour coroutineHandler;
	/// <summary>
	/// stop() only clears this flag; the running coroutine sees it at its next pass and exits.
	/// </summary>
	static bool _playing = false;
	// Only the coroutine of the latest play() runs: an earlier one ends at its next pass.
	static int _run = 0;

	/// <summary>
	/// Advanced once per pass; changed only from the queues inside the coroutine in this class, so
	/// a queue call made during advanceTime does not alter a set being enumerated.
	/// </summary>
	public static HashSet<Movie> activeMovies = new HashSet<Movie>();
	/// <summary>
	/// queueAddition and queueRemoval keep a movie in at most one of these two queues, so the
	/// latest request for it wins.
	/// </summary>
	public static HashSet<Movie> addMovieQueue = new HashSet<Movie>();
	public static HashSet<Movie> removeMovieQueue = new HashSet<Movie>();

	/// <summary>
	/// Guide counterparts of the sets above, advanced by wall-clock time instead of Time.deltaTime.
	/// </summary>
	public static HashSet<Movie> activeGuideMovies = new HashSet<Movie>();
	public static HashSet<Movie> addGuideMovieQueue = new HashSet<Movie>();
	public static HashSet<Movie> removeGuideMovieQueue = new HashSet<Movie>();

	static List<AnimationSet> _animationSets = new List<AnimationSet>();

	public static void init(MonoBehaviour handler)
	{
		coroutineHandler = handler;
		play();
	}

	public static bool isPlaying() { return _playing;  }

	public static void stop()
	{
		_playing = false;
	}

	public static void play()
	{
		_playing = true;
		// Each call starts a new loop with a fresh run number.
		coroutineHandler.StartCoroutine(animateMovies(++_run));
	}

	public static AnimationSet loadAnimationSet(string animationPath, float size_multiplier = 1.0f,
												bool resolution_independent = true)
	{
		// The atlas is loaded on every call, even when the set itself is already cached.
		Futile.atlasManager.LoadAtlas(animationPath, resolution_independent);
		foreach (AnimationSet aset in _animationSets) {
			// Cached sets are keyed by their stored path, which carries Futile.resourceSuffix when
			// not resolution independent, so both variants of one path can be held at once.
			if (aset.animationPath == (resolution_independent ? animationPath : animationPath + Futile.resourceSuffix)) {
				return aset;
			}
		}
		AnimationSet set;
		if (resolution_independent) {
			set = new AnimationSet(animationPath, size_multiplier);
		} else {
			set = new AnimationSet(animationPath + Futile.resourceSuffix, size_multiplier);
		}
		// name keeps the path as passed, without the suffix; doesContainAnimationSet matches on
		// this.
		set.name = animationPath;
		_animationSets.Add(set);
		return set;
	}

	public static bool doesContainAnimationSet(string name) {
		int i = 0, n = _animationSets.Count;
		while(i < n) {
			if (_animationSets[i].name == name) {
				return true;
			}
			++i;
		}
		return false;
	}

	/// <summary>
	/// Matches on the stored path, so a set loaded without resolution independence is only found
	/// when the suffixed path is passed. Matches are collected first because a List cannot be
	/// changed while foreach walks it.
	/// </summary>
	public static void unloadAnimationSet(string animationPath) {
		Futile.atlasManager.ActuallyUnloadAtlasOrImage(animationPath);
		HashSet<AnimationSet> sets_to_remove = new HashSet<AnimationSet>();
		foreach (AnimationSet aset in _animationSets) {
			if (aset.animationPath == animationPath) {
				sets_to_remove.Add(aset);
			}
		}
		foreach (AnimationSet aset in sets_to_remove) {
			aset.Unload();
			_animationSets.Remove(aset);
		}
	}



	/// <summary>
	/// Filled only while DEBUG_POOL is true.
	/// </summary>
	public static Dictionary<string, int> MovieCount = new Dictionary<string, int>();
	/// <summary>
	/// Free movies by name. A key exists only once GetAnimationFromPool was asked for that name,
	/// and Release drops movies whose name has no key.
	/// </summary>
	public static Dictionary<string, List<Movie>> MoviePool = new Dictionary<string, List<Movie>>();
	private static bool DEBUG_POOL = false;
	/// <summary>
	/// A pooled movie is made visible, reset to scale 1, rewound and played; otherwise GetAnimation
	/// builds a new one and throws if no library has the name.
	/// </summary>
	public static Movie GetAnimationFromPool(string name) {
		if (MoviePool.ContainsKey(name)) {
			if (MoviePool[name].Count > 0) {
				Movie movie = MoviePool[name].Pop();
				movie.isVisible = true;
				movie.scale = 1;
				movie.goTo(0).play();
				return movie;
			} else {
				return GetAnimation(name);
			}
		} else {
			// Creating the empty list here is what lets a later Release of this movie be pooled.
			MoviePool[name] = new List<Movie>();
			return GetAnimation(name);
		}
	}

	public static void FlushPools() {
		// Only drops references; pooled movies are not unloaded.
		MoviePool.Clear();
		MovieCount.Clear();
	}

	public static void Release(Movie movie) {
		try {
			// A KeyNotFoundException for an unpooled name is caught, and the movie is then left
			// without the reset below.
			MoviePool[movie.name].Add(movie);
		} catch {
			return;
		}
		movie.x = 0;
		movie.y = 0;
		movie.ClearEffectFunctions();
		movie.ClearColorFunctions();
		movie.SetColor(Color.white);
		foreach (Layer layer in movie.layers) {
			layer.isVisible = true;
		}
		if (movie.container != null) {
			movie.RemoveFromContainer();
		}
	}

	/// <summary>
	/// Seconds since 1970 at the previous pass; -1 means no pass yet, so the first pass gives guide
	/// movies a delta of 0.
	/// </summary>
	public static double lastTick = -1;
	static IEnumerator animateMovies(int run) {
		while (_playing && run == _run) {
			foreach (Movie removed in removeMovieQueue) {
				activeMovies.Remove(removed);
			}
			foreach (Movie added in addMovieQueue) {
				activeMovies.Add(added);
			}
            foreach (Movie removed in removeGuideMovieQueue)
            {
                activeGuideMovies.Remove(removed);
            }
            foreach (Movie added in addGuideMovieQueue)
            {
                activeGuideMovies.Add(added);
            }
			addMovieQueue.Clear();
			removeMovieQueue.Clear();
            addGuideMovieQueue.Clear();
            removeGuideMovieQueue.Clear();
			foreach (Movie m in activeMovies) {
				m.advanceTime(Time.deltaTime);
			}
            // DateTime.Now is unaffected by Time.timeScale, so guide movies keep moving when the
            // game is time-scaled. Passes at 100.00 and 100.25 seconds give dt 0.25.
            double system_seconds = (DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0))).TotalSeconds;
            double dt = 0;
            if (lastTick > 0)
            {
                dt = (system_seconds - lastTick);
            }
            lastTick = system_seconds;
            foreach (Movie m in activeGuideMovies)
            {
                m.advanceTime((float)dt);
            }

			// Resumes on the next frame.
			yield return null;
		}
	}

	public static Movie GetAnimation(string name) {
		if (name == null) { throw new FutileException("Cannot create a movie with NULL animation name!"); }
		// Sets are searched in load order and the first library holding the name wins; each call
		// builds a new Movie.
		foreach (AnimationSet anim_set in _animationSets) {
			foreach (LibraryDefinition library in anim_set.libraries.Values) {
				if (library.movies.ContainsKey(name)) {
					if (DEBUG_POOL) {
						if (MovieCount.ContainsKey(name)) {
							MovieCount[name] += 1;
						} else {
							MovieCount[name] = 1;
						}
						Debug.Log("MOVIE " + name + ": " + MovieCount[name]);
					}
					return new Movie(library.movies[name], library.frameRate, library, library.sizeMultiplier,
										library.extraLayerMultiplier);
				}
			}
		}
		throw new FutileException("UNABLE TO FIND ANIMATION NAMED " + name);
	}

	/// <summary>
	/// Limited to the library named collection, and returns null instead of throwing when nothing
	/// matches.
	/// </summary>
	public static Movie GetAnimation(string collection, string name) {
		foreach (AnimationSet anim_set in _animationSets) {
			foreach (LibraryDefinition library in anim_set.libraries.Values) {
				if (library.name == collection && library.movies.ContainsKey(name)) {
					if (DEBUG_POOL) {
						if (MovieCount.ContainsKey(name)) {
							MovieCount[name] += 1;
						} else {
							MovieCount[name] = 1;
						}
						Debug.Log("MOVIE " + name + ": " + MovieCount[name]);
					}
					return new Movie(library.movies[name], library.frameRate, library, library.sizeMultiplier,
										library.extraLayerMultiplier);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Keys from all sets are concatenated, so a library name present in two sets appears twice.
	/// </summary>
	public static string[] LibraryNames() {
		List<string> names = new List<string>();
		foreach (AnimationSet anim_set in _animationSets) {
			string[] libs = new string[anim_set.libraries.Count];
			anim_set.libraries.Keys.CopyTo(libs, 0);
			names.AddRange(libs);
		}
		return names.ToArray();
	}

	public static string[] MoviesInLibrary(string library) {
		foreach (AnimationSet anim_set in _animationSets) {
			// Only the first set holding the library is read.
			if (anim_set.libraries.ContainsKey(library)) {
				string[] movies = new string[anim_set.libraries[library].movies.Count];
				anim_set.libraries[library].movies.Keys.CopyTo(movies, 0);
				return movies;
			}
		}
		return new string[] {};
	}

	public static void setPivot(FSprite sprite, float pivot_x, float pivot_y) {
		float sprite_width = sprite.element.sourceSize.x;
		float sprite_height = sprite.element.sourceSize.y;
		// Converts a pixel pivot measured from the top-left into a 0..1 anchor with y flipped.
		// With width 100, height 200, resourceScale 1 and pivot (25, 50): anchorX 0.25, anchorY 1
		// - 0.25 = 0.75.
		sprite.anchorX = pivot_x / (sprite_width * Futile.resourceScale);
		sprite.anchorY = 1 - (pivot_y / (sprite_height * Futile.resourceScale));
	}

	public static void setMoviePivot(Movie movie, float pivot_x, float pivot_y) {
		// With pivot (10, 20) and resourceScale 2 the anchor is (-5, 10).
		movie.anchor = new Vector2(-1 * pivot_x / Futile.resourceScale, pivot_y / Futile.resourceScale);
	}

	public static void queueAddition(Movie movie) {
		// Guide movies go to their own queues and are timed by wall clock.
		if (movie.isGuide) {
			queueGuideAddition(movie);
		} else {
			removeMovieQueue.Remove(movie);
			addMovieQueue.Add(movie);
		}
	}

	public static void queueRemoval(Movie movie) {
		if (movie.isGuide) {
			queueGuideRemoval(movie);
		} else {
			addMovieQueue.Remove(movie);
			removeMovieQueue.Add(movie);
		}
	}

	public static void queueGuideAddition(Movie movie) {
		removeGuideMovieQueue.Remove(movie);
		addGuideMovieQueue.Add(movie);
	}

	public static void queueGuideRemoval(Movie movie) {
		addGuideMovieQueue.Remove(movie);
		removeGuideMovieQueue.Add(movie);
	}
}

/// <summary>
/// One loaded resource: the text asset at the path plus "_animations" holds a JSON list of library
/// dictionaries, each built into a LibraryDefinition keyed by its name.
/// </summary>
public class AnimationSet {
	public string name;
	public float sizeMultiplier = 1f;
	public float extraLayerMultiplier = 1f;
	public Dictionary<string, LibraryDefinition> libraries;
	public string animationPath;

	public AnimationSet(string animation_path, float size_multiplier) {
		libraries = new Dictionary<string, LibraryDefinition>();
		animationPath = animation_path;
		TextAsset anim_json = Resources.Load<TextAsset>(animationPath + "_animations");
		List<object> anim_data = MiniJsonExtensions.listFromJson(anim_json.text);
		Resources.UnloadAsset(anim_json);
		anim_json = null;
		// The parsed data is kept, so the text asset is freed right away.
		Resources.UnloadUnusedAssets();
		sizeMultiplier = size_multiplier;
		LibraryDefinition library;
		// Each list element is cast to a dictionary, so any other element type throws
		// InvalidCastException.
		foreach (Dictionary<string, object> library_dict in anim_data) {
			library = new LibraryDefinition(library_dict, size_multiplier);
            try
            {
                libraries.Add(library.name, library);
            }
            catch
            {
                Debug.Log("POSSIBLE DUPLICATE: " + library.name + " FROM " + animation_path);
                libraries.Add(library.name, library);
            }
		}
	}

	public void Unload() {
		foreach (LibraryDefinition lib in libraries.Values) {
			lib.Unload();
		}
		libraries.Clear();
		// After this, SetExtraLayerMultiplier on this set would throw; unloadAnimationSet also
		// removes the set from the manager's list.
		libraries = null;
	}

	/// <summary>
	/// Pushes the value down to every loaded library.
	/// </summary>
	public void SetExtraLayerMultiplier(float elm) {
		extraLayerMultiplier = elm;
		foreach (LibraryDefinition lib in libraries.Values) {
			lib.SetExtraLayerMultiplier(elm);
		}
	}

	public Movie GetMovie(string name) {
		if (libraries.ContainsKey(name)) {
		}
		return null;
	}
}

/// <summary>
/// Absent keys default to pivot 0, skew 0, scale 1, loc 0, tweened true and alpha 1, while index
/// and duration must be present or the lookup throws KeyNotFoundException.
/// </summary>
public class Keyframe {
	public Vector2 pivot {
		get { return new Vector2(pivotX, pivotY); }
	}
	
	public float pivotX;
	public float pivotY;
	public int duration;
	public bool tweened;
	public float skewX;
	public float skewY;
	public float locX;
	public float locY;
	public float scaleX;
	public float scaleY;
	public float alpha;
	public float ease;
	public int index;
	public string symbol;
	public string label;

	public Keyframe(Dictionary<string, object> data) {
		List<object> values;
		
		if (data.ContainsKey("pivot")) {
			values = (List<object>)data["pivot"];
			// Numbers go through ToString and float.Parse, which uses the current culture.
			pivotX = float.Parse(values[0].ToString());
			pivotY = float.Parse(values[1].ToString());
		} else {
			pivotX = 0;
			pivotY = 0;
		}
		
		if (data.ContainsKey("ease")) {
			// ease stays 0 when absent.
			ease = float.Parse(data["ease"].ToString());
		}
		
		if (data.ContainsKey("skew")) {
			values = (List<object>)data["skew"];
			skewX = float.Parse(values[0].ToString());
			skewY = float.Parse(values[1].ToString());
		} else {
			skewX = 0;
			skewY = 0;
		}
		
		if (data.ContainsKey("scale")) {
			values = (List<object>)data["scale"];
			scaleX = float.Parse(values[0].ToString());
			scaleY = float.Parse(values[1].ToString());
		} else {
			scaleX = 1;
			scaleY = 1;
		}
		
		if (data.ContainsKey("loc")) {
			values = (List<object>)data["loc"];
			locX = float.Parse(values[0].ToString());
			locY = float.Parse(values[1].ToString());
		} else {
			locX = 0;
			locY = 0;
		}

		if (data.ContainsKey("tweened")) {
			tweened = bool.Parse(data["tweened"].ToString());
		} else {
			tweened = true;
		}
		
		if (data.ContainsKey("alpha")) {
			alpha = float.Parse(data["alpha"].ToString());
		} else {
			alpha = 1f;
		}

		index = int.Parse(data["index"].ToString());
		duration = int.Parse(data["duration"].ToString());

		if (data.ContainsKey("ref")) {
			symbol = (string)data["ref"];
		} else {
			// A keyframe without a ref gets the marker symbol and alpha 0, so it draws nothing.
			symbol = NO_REF_DEFAULT_STRING;
			alpha = 0;
		}

		if (data.ContainsKey("label")) {
			label = (string)data["label"];
		}
	}
	
	public const string NO_REF_DEFAULT_STRING = "oi34fhp387erhpiw54buyaehw4pohrfwB";
}
