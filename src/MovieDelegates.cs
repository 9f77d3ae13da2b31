/*
 * Delegates reporting a movie event, a passed frame and a stop frame.
 */
using UnityEngine;

public delegate void MovieDelegate(Movie movie);
public delegate void FramePassed(Movie movie, int frame);
public delegate void StopDelegate(Movie movie, int frame);
