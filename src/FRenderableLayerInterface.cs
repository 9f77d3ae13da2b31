/*
 * Layers implement Update, which receives a depth value.
 */
using UnityEngine;

public interface FRenderableLayerInterface
{
	void Update(int depth);
}
