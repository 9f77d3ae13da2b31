/*
 * Label alignment choices, with Custom alongside the three fixed positions.
 */
using UnityEngine;

public enum FLabelAlignment
{
    Center,
    Left,
    Right,
    Custom
}
