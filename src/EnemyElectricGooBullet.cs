using UnityEngine;

/// <summary>
/// Enemy lane strike that applies a stun and, as a DecalBullet, attaches a one-shot hit animation
/// to the node it strikes.
/// </summary>
public class EnemyElectricGooBullet : EnemyBullet, DecalBullet {
	
	public EnemyElectricGooBullet(int lane, float damage, int stun_time) : base(lane, damage)
	{
		AddStun(stun_time);
	}
	
	public override void Update (float dt)
	{
		DestroyBullet();
	}
	
	public void SetDecalTarget(FNode node) {
		Movie movie = AnimationManager.GetAnimation("BisonBulletHit");
		// The animation is halved on the _ipad resource suffix.
		if (Futile.resourceSuffix == "_ipad") {
			movie.scale = .5f;
		}
		if (node is FContainer)
			(node as FContainer).AddChild(movie);
		else if (node.container != null)
			node.container.AddChild(movie);
		
		if (movie.container != null)
		{
			movie.playOnce(true);
			float kickoff = Time.time;
			// Each frame keeps the animation on top until DtDConfig.BisonStunTime seconds pass,
			// then removes it and cancels the effect.
			FutileEffect.Create((FutileEffect effect) => {
				if (Time.time - kickoff > DtDConfig.BisonStunTime) {
					movie.RemoveFromContainer();
					effect.Cancel();
				}
				else {
					movie.MoveToFront();
				}
			});
		}
	}
}
