/*
 * Holds shared game constants and a static name for the current music track.
 */
using UnityEngine;

public class MagicNumbers : MonoBehaviour
{
    public const float BOOSTER_WARMUP_TIME = 3.0f;	

    //soundbox
    public static string CURRENT_MUSIC_TRACK;
	
	public static float gridRangeToPixelRange { get { return 400f / 7f; } }
}
