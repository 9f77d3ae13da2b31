/*
 * Delegate reporting that a movie passed a named frame label.
 */
using UnityEngine;

public delegate void LabelPassed(Movie movie, string frameLabel);
