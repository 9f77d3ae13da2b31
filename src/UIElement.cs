/*
 * UI elements draw themselves and report their bounds as a Rect.
 */
using UnityEngine;

public interface UIElement {

    void DrawElement();

    Rect GetBounds();

}
