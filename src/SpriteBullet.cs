using UnityEngine;

/**
 * This bullet is designed to use a single Futile sprite object for its bullet design.
 * The design of the bullet is up to you; there is a FSprite object that the child inherits and overrides.
 * The code that deals with collision-detection acts on the vector and shape of the FSprite object and not the design.
 * 
 * The design can be changed by referencing the FSPrite object "sprite", and manipulating it as you will. 
 * 
 * \code
 * public class Bullet_TestDesign : SpriteBullet 
 * {
 * 
 * 	public Bullet_TestDesign (float damage) : base("testDesign", damage)
 * 	{
 * 		sprite.color = Color.gray;
 * 	}
 * }
 * \endcode
 */
public abstract class SpriteBullet : Bullet
{
	/// Sprite used for detection of collision and position
	public FSprite sprite;

	/// Constructor
	public SpriteBullet (string texture, float damage) : base(damage)
	{
		this.sprite = new FSprite (texture);
		AddChild (sprite);
	}
	
	/// Returns the rect of the inherited sprite
	public override Rect GetCollider() {
		// The collider comes from the sprite's local rect, so its shape follows the sprite.
		return this.sprite.localRect;
	}
	
	/// Returns true if there is a current collision between this bullet and the creep
	public override bool CheckCollision(Creep c)
	{
		// Delegates to the Rect overload so subclasses only need to override that one to change
		// creep hits.
		return CheckCollision (c.GetCollider ());
	}
	
	/// Returns true if there is a current collision between this bullet and the boss
	public override bool CheckCollision(Boss b)
	{
		// The boss supplies a collider for this bullet's current x, so the result depends on the
		// lane the bullet is in.
		return CheckCollision (b.GetColliderForX (x));
	}
}
