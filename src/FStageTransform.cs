/*
 * A plain value holding position, rotation and local scale together.
 */
using UnityEngine;

public struct FStageTransform
{
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 localScale;
}
