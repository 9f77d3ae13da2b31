/*
 * Declares a bullet callback plus interfaces for decal targeting and touch priority.
 */
using UnityEngine;

public delegate void BulletRequest(Bullet bullet);

public interface DecalBullet {
	void SetDecalTarget(FNode node);
}


public interface FCapturedTouchableInterface {
	int touchPriority {get;}
}
