/*
 * One laid-out line of letters: its bounds, letter count and quads.
 */
using UnityEngine;

public struct FLetterQuadLine
{
	public Rect bounds;
	public int letterCount;
	public FLetterQuad[] quads;
}
