/*
 * Development tool that boots Futile, loads the gameplay atlases and the listed animation sets,
 * and builds an on-screen panel for spawning and inspecting animations. Typed or tab-picked
 * collection and clip names spawn a playing movie on the stage with an invisible button sized to
 * it. Releasing that button selects the movie, wiring drag handlers and a panel of layer toggles
 * and scale buttons. Only one movie is selected and only one drag target exists at a time.
 */
using UnityEngine;
using System;

/*
 * 
 * 
 * FOR USE ONLY IN DEVELOPMENT
 * 
 * 
*/



public class MoviePreviewer : MonoBehaviour
{
	private delegate void MovieSelectedEvent(FButton movieButton, Movie movie);
	private event MovieSelectedEvent movieSelected;
	public Color backgroundColor = new Color(223f/255, 205f/255, 157f/255);
	public string[] animationSets;
	
	private Movie selectedMovie;
	private FButton selectedMovieButton;
	private UI selectedMovieUI;

    void Start()
    {
		FutileParams fparams = new FutileParams(false, false, true, false);
		fparams.backgroundColor = backgroundColor;
        fparams.AddResolutionLevel(640f,  1136f,   2f,   2f, "_iphone5");
        fparams.AddResolutionLevel(640f,   960f, 1.69f,   2f, "_iphone5");
		// An origin of (0.5, 0.5) puts stage point (0, 0) at the screen centre.
		fparams.origin = new Vector2(.5f, .5f);
		
		Futile.instance.Init(fparams);
		Futile.atlasManager.LoadAtlases("Atlases/atlas_gameplay");
		Futile.atlasManager.LoadAtlas("Atlases/font_atlas", true);
		ScreenManager.init(this, "modal");
		AnimationManager.init(this);
		
		// Each name in the public animationSets array is loaded from the Animation/ folder.
		foreach (string s in animationSets)
			AnimationManager.loadAnimationSet("Animation/"+s, 1f, true);

		initUI();
    }
	
	private void initUI() {
		// This routes every spawned movie's button release to MovieSelected.
		movieSelected += MovieSelected;

        gameObject.AddUnityUI();
		
		UITextField collectionTF = new UITextField(new Rect(25, 300, 100, 20), "Collection here");
		UITextField clipTF = 	   new UITextField(new Rect(135, 300, 100, 20), "Clip here");
			
		UIButton addButton = new UIButton(new Rect(245, 295, 35, 30), "Add", (string obj) => {
			try {
				// A single clip is looked up only when the clip field holds something other than
				// empty, its placeholder or the error text; otherwise the whole collection is
				// requested as one animation.
				if (clipTF.GetText() != string.Empty && clipTF.GetText() != "Clip here" && clipTF.GetText() != "No such clip!")
				{
					Movie m = AnimationManager.GetAnimation(collectionTF.GetText(), clipTF.GetText());
					m.play(true);
					FButton b = new FButton("modal");
					b.SetColors(Color.clear, Color.clear);
					Rect rect = new Rect();
					// The button is stretched to the movie's bounds with 1.5 times the height; for
					// example, a 100-high movie and a 50-high button sprite give a y scale factor
					// of 3.
					rect = m.getBounds(Futile.stage, ref rect);
					b.scaleX *= rect.width / b.sprite.width;
					b.scaleY *= (1.5f * rect.height / b.sprite.height);
					// The handler passes the button's container, which is the movie m, because the
					// button is added to it below.
					b.SignalRelease += delegate(FButton button) {
						if (movieSelected != null)
							movieSelected(b, (Movie)b.container);
					};
					m.AddChild(b);
					m.y += 100;
					Futile.stage.AddChild(m);
				}
				else
				{
					Movie m = AnimationManager.GetAnimation(collectionTF.GetText());
					m.play(true);
					FButton b = new FButton("modal");
					b.SetColors(Color.clear, Color.clear);
					Rect rect = new Rect();
					rect = m.getBounds(Futile.stage, ref rect);
					b.scaleX *= rect.width / b.sprite.width;
					b.scaleY *= (1.5f * rect.height / b.sprite.height);
					b.SignalRelease += delegate(FButton button) {
						if (movieSelected != null)
							movieSelected(b, (Movie)b.container);
					};
					m.AddChild(b);
					m.y += 100;
					Futile.stage.AddChild(m);
				}
			} catch (Exception e) {
				// Any lookup or setup failure is logged and both fields show the error text, which
				// the clip check then treats like an empty field.
				Debug.Log("Warning!  Error loading requested clip!  " + e.ToString());
				collectionTF.SetText("No such clip!");
				clipTF.SetText("No such clip!");
			}
		});
			
		UIButton removeButton = new UIButton(new Rect(290, 295, 35, 30), "Del", (string obj) => {
			// This removes only the current selection from the stage; selectedMovie itself stays
			// set.
			if (selectedMovie != null)
				Futile.stage.RemoveChild(selectedMovie);
		});
			
		UIHorizontalSlider timeSlider = new UIHorizontalSlider(new Rect(25f, 340, 300f, 20f), val => {
			// A slider value of 0.5, the starting one, gives time scale 1.
			Time.timeScale = val * 2;
		}, .5f);
			
		gameObject.UI().Add(collectionTF);
		gameObject.UI().Add(clipTF);
		gameObject.UI().Add(addButton);
		gameObject.UI().Add(removeButton);
		gameObject.UI().Add(timeSlider);
		
		// The first tab bar lists libraries: picking one fills the collection field and returns
		// its movie names for the second bar, and a pick there fills the clip field.
		UITabbedHeirarchy tabbedHeir = new UITabbedHeirarchy(new Rect(25, 375, 300, 110), new Func<UITabBar, string[]>[]{
			(tabBar) => {
				collectionTF.SetText(tabBar.GetSelectedString());
				return AnimationManager.MoviesInLibrary(tabBar.GetSelectedString());
			},
			(tabBar) => {
				clipTF.SetText(tabBar.GetSelectedString());
				return null;
			}},
			AnimationManager.LibraryNames());
		
		gameObject.UI().Add(tabbedHeir);
	}
	
	private void MovieSelected(FButton movieButton, Movie movie) {
		// Reselecting the same movie leaves the handlers and panel as they are.
		if (selectedMovie == movie)
			return;
		
		if (selectedMovie != null)
		{
			// The earlier selection's button stops dragging its movie.
			selectedMovieButton.SignalPress -= StartDrag;
			selectedMovieButton.SignalRelease -= StopDrag;
			// The old scale and layer panel is removed before a new one is built.
			gameObject.UI().Remove(selectedMovieUI);
		}
		
		selectedMovie = movie;
		selectedMovieButton = movieButton;
		movieButton.SignalPress += StartDrag;
		movieButton.SignalRelease += StopDrag;
		
		// A fresh panel per selection holds the layer toggles and buttons that scale the selected
		// movie by 0.9 or 1.1 per press.
		selectedMovieUI = new UI();
		selectedMovieUI.Add(CreateScrollingToggleForMovie(selectedMovie));
		selectedMovieUI.Add(new UIButton(new Rect(130, 475, 35, 30), "-X", (string obj) => {
			selectedMovie.scaleX *= .9f;
		}));
		selectedMovieUI.Add(new UIButton(new Rect(170, 475, 35, 30), "+X", (string obj) => {
			selectedMovie.scaleX *= 1.1f;
		}));
		selectedMovieUI.Add(new UIButton(new Rect(130, 510, 35, 30), "-Y", (string obj) => {
			selectedMovie.scaleY *= .9f;
		}));
		selectedMovieUI.Add(new UIButton(new Rect(170, 510, 35, 30), "+Y", (string obj) => {
			selectedMovie.scaleY *= 1.1f;
		}));
		
		gameObject.UI().Add(selectedMovieUI);
	}
	
	private void StartDrag(FButton b) {
		// The drag moves the button's parent, which is the movie itself.
		DragManager.Spawn(b.container);
	}
	
	private void StopDrag(FButton b) {
		// This ignores which button fired and clears whatever drag is active.
		DragManager.Destroy();
	}
	
	private UIScrollView CreateScrollingToggleForMovie(Movie movie) {
		UIScrollView scroll = new UIScrollView(new Rect(25, 475, 100, 100), true);
		for (int i = 0; i < movie.layers.Count; i++) {
			Layer layer = movie.layers[i];
			// Each toggle shows or hides one layer by setting its colour to white or clear, and
			// starts on when the layer's colour isn't clear. Because layer is declared inside the
			// loop, each lambda captures its own layer.
			scroll.AddElement(new UIToggle(new Rect(0, 30 * i, 80, 30), layer.name, (bool isOn) => { layer.SetColor(isOn?Color.white:Color.clear); }, layer.GetColor() != Color.clear));
		}
		return scroll;
	}
	
	/// <summary>
	/// Touch target that moves one node by the first touch's per-frame delta; the static instance
	/// keeps at most one registered at a time.
	/// </summary>
	private class DragManager : FMultiTouchableInterface
	{
		private FNode node;
		
		private DragManager(FNode node) {
			this.node = node;
		}
		
		private static DragManager dm = null;
		public static void Spawn(FNode node)
		{
			// Any earlier drag target is unregistered before the new one is added.
			if (dm != null) {
				Destroy();
			}
			
			dm = new DragManager(node);
			Futile.touchManager.AddMultiTouchTarget(dm);
		}
		
		public static void Destroy()
		{
			if (dm != null) {
				Futile.touchManager.RemoveMultiTouchTarget(dm);
				dm = null;
			}
		}
		
		public void HandleMultiTouch(FTouch[] touches) {
			// Only touches[0] is used, so other simultaneous touches have no effect.
			node.x += touches[0].deltaPosition.x;
			node.y += touches[0].deltaPosition.y;
		}
	}
}
