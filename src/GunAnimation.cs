/// <summary>
/// Builds and holds the animated movie for a gun model and keeps it at a per-type offset.
/// initialize, used by the constructor and by Gun.Upgrade, replaces any previous movie and sorts
/// its layers into a stopped fire layer, hidden projectile layers and looping others. Fire replays
/// the fire layer once, and Update reapplies the offset on each call.
/// </summary>
public class GunAnimation
{
	public FContainer container;
	public GunModel model;
	public Movie movie;
	public Movie fireLayer;
	public int level;

	public GunAnimation(FContainer container, GunModel model, int level = 1)
	{
		this.initialize(container, model, level);
	}

	public void initialize(FContainer container, GunModel model, int level)
	{
		this.container = container;
		this.model = model;
		this.level = level;
        // Detaching the old movie first keeps an upgrade from stacking movies.
        if (movie != null && movie.container != null)
        {
            movie.container.RemoveChild(movie);
        }
		this.movie = AnimationManager.GetAnimation(model.swfName, model.movieName);
		if(Futile.resourceSuffix == "_ipad" && movie != null){
			this.movie.scale = 0.5f;
		}
		
		if(movie == null)
		{
			throw new FutileException("INVALID ANIMATION: " + model.swfName + "," + model.movieName);
		}


		this.container.AddChild(movie);
		this.fireLayer = null;

		// Layer names match case-insensitively; a movie without a fire layer leaves fireLayer
		// null, which Fire skips.
		foreach(Layer layer in this.movie.layers)
		{
			if(layer.name.ToLower() == "fire"){
				this.fireLayer = layer.GetLayerAsMovie();
				this.fireLayer.stop(true);
			}else if (layer.name.ToLower() == "projectile") {
				layer.isVisible = false;
			}else if(layer.name.ToLower() == "frames"){
				//do nothing
			}else{
			  layer.GetLayerAsMovie().loop(true);
			}
		}
		
		this.ShiftMovie();
	}

	/// <summary>
	/// Resets to the origin before offsetting, so the offset never accumulates across Update calls.
	/// </summary>
	private void ShiftMovie()
	{
		movie.x = 0;
		movie.y = 0;

		switch(this.model.type)
		{
			case "CANNON":
				movie.y += 30;
				movie.x -= 25;
				break;
			case "SHOTGUN":
				break;
			case "CROSSBOW":
				break;
			case "FLAME":
				break;
			case "BALLISTIC":
				movie.x += 1;
				break;
			case "LIGHTNING":
				break;
		}
		
	}

	public void Fire()
	{
		if(this.fireLayer != null){
			this.fireLayer.stop(true);
			this.fireLayer.goTo(0, true);
			this.fireLayer.playOnce(true);
		}
	}

	public void Update(float dt)
	{
		this.ShiftMovie();
	}
}
