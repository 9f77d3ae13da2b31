/*
 * Delegates for healing a turret at a point and for requesting money, with deduction on by
 * default.
 */
using UnityEngine;

public delegate bool HealTurret(int healing, Vector2 position);
public delegate bool MoneyOrderRequest(int amount, bool doDeduct = true);
