using UnityEngine;

/**
 * This bullet uses an animation node for its bullet design.
 */
public abstract class MovieBullet : Bullet
{
	public FNode movie;
	
	public MovieBullet (FNode movie, float damage) : base (damage)
	{
		this.movie = movie;
		AddChild (movie);
	}

	/// <summary>
	/// The earlier movie is removed here, and this returns the bullet for chaining.
	/// </summary>
	public virtual Bullet SetAnimation (Movie movie)
	{
		this.movie.RemoveFromContainer ();
		this.movie = movie;
		AddChild (movie);
		return this;
	}
}
