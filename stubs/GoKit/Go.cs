// Stands in for the GoKit tween library (old API: Go, TweenConfig, AbstractTween, EaseType): own code, only what src calls.
// Go.to tweens float properties or fields found by reflection, advanced every frame by Time.deltaTime from the engine loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Tweens float properties or fields of any object: Go.to builds a Tween from a TweenConfig,
/// finding each named member by reflection in the target's class or its bases and fixing start and
/// end values (a relative end adds to the start). The static constructor registers Update as engine
/// update 200, which advances every tween by Time.deltaTime and, once one ends, removes it before
/// calling its onComplete. Under RemoveOnConflictingDuplicate, a new tween drops older ones on the
/// same member of the same target.
/// </summary>
public enum EaseType
{
	Linear,
	BackOut,
	BounceIn,
	BounceOut,
	CircOut,
	ExpoOut
}

public enum DuplicatePropertyRuleType
{
	None,
	RemoveOnConflictingDuplicate
}

public class AbstractTween
{
}

public class Tween : AbstractTween
{
	private class FloatProp
	{
		public string name;
		public PropertyInfo property;
		public FieldInfo field;
		public float start;
		public float end;
	}

	private object target;
	private float duration;
	private List<FloatProp> props = new List<FloatProp>();
	private EaseType easeType;
	private Action<AbstractTween> onComplete;
	private float elapsed;

	internal Tween(object target, float duration, TweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		easeType = config.easeType ?? Go.defaultEaseType;
		onComplete = config.onCompleteAction;
		foreach (TweenConfig.FloatPropSetting setting in config.floatProps)
		{
			FloatProp prop = new FloatProp();
			prop.name = setting.name;
			for (Type type = target.GetType(); type != null && prop.property == null && prop.field == null; type = type.BaseType)
			{
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				PropertyInfo property = type.GetProperty(setting.name, flags);
				if (property != null && property.PropertyType == typeof(float) && property.CanRead && property.CanWrite)
					prop.property = property;
				FieldInfo field = type.GetField(setting.name, flags);
				if (prop.property == null && field != null && field.FieldType == typeof(float))
					prop.field = field;
			}
			if (prop.property == null && prop.field == null)
				throw new ArgumentException("Go.to: " + target.GetType().Name + " has no float property or field '" + setting.name + "'");
			prop.start = Get(prop);
			prop.end = setting.isRelative ? prop.start + setting.endValue : setting.endValue;
			props.Add(prop);
		}
	}

	internal bool Tweens(object other, string name)
	{
		return target == other && props.Exists(p => p.name == name);
	}

	private float Get(FloatProp prop)
	{
		return (float)(prop.property != null ? prop.property.GetValue(target, null) : prop.field.GetValue(target));
	}

	private void Set(FloatProp prop, float value)
	{
		if (prop.property != null)
			prop.property.SetValue(target, value, null);
		else
			prop.field.SetValue(target, value);
	}

	// Advances by dt seconds; returns true once the properties have reached their end values.
	internal bool Advance(float dt)
	{
		elapsed += dt;
		float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
		float eased = t >= 1 ? 1 : Ease(easeType, t);
		foreach (FloatProp prop in props)
			Set(prop, prop.start + (prop.end - prop.start) * eased);
		return t >= 1;
	}

	internal void Complete()
	{
		if (onComplete != null)
			onComplete(this);
	}

	internal static float Ease(EaseType type, float t)
	{
		switch (type)
		{
		case EaseType.BackOut:
			float u = t - 1, s = 1.70158f;
			return u * u * ((s + 1) * u + s) + 1;
		case EaseType.BounceIn:
			return 1 - Bounce(1 - t);
		case EaseType.BounceOut:
			return Bounce(t);
		case EaseType.CircOut:
			return Mathf.Sqrt(1 - (t - 1) * (t - 1));
		case EaseType.ExpoOut:
			return 1 - Mathf.Pow(2, -10 * t);
		default:
			return t;
		}
	}

	// A ball dropped at 0 that lands at 1 and bounces three times, each bounce lower.
	private static float Bounce(float t)
	{
		const float k = 7.5625f, w = 2.75f;
		if (t < 1 / w)
			return k * t * t;
		if (t < 2 / w)
			return k * (t -= 1.5f / w) * t + 0.75f;
		if (t < 2.5f / w)
			return k * (t -= 2.25f / w) * t + 0.9375f;
		return k * (t -= 2.625f / w) * t + 0.984375f;
	}
}

public class TweenConfig
{
	internal struct FloatPropSetting
	{
		public string name;
		public float endValue;
		public bool isRelative;
	}

	internal List<FloatPropSetting> floatProps = new List<FloatPropSetting>();
	internal EaseType? easeType;
	internal Action<AbstractTween> onCompleteAction;

	public TweenConfig floatProp(string propName, float endValue, bool isRelative = false)
	{
		FloatPropSetting setting = new FloatPropSetting();
		setting.name = propName;
		setting.endValue = endValue;
		setting.isRelative = isRelative;
		floatProps.Add(setting);
		return this;
	}

	public TweenConfig setEaseType(EaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public TweenConfig onComplete(Action<AbstractTween> onComplete)
	{
		onCompleteAction = onComplete;
		return this;
	}
}

public static class Go
{
	public static EaseType defaultEaseType = EaseType.Linear;
	public static DuplicatePropertyRuleType duplicatePropertyRule = DuplicatePropertyRuleType.None;

	private static List<Tween> tweens = new List<Tween>();

	static Go()
	{
		PlayerLoop.AddEngineUpdate(200, Update);
	}

	public static Tween to(object target, float duration, TweenConfig config)
	{
		Tween tween = new Tween(target, duration, config);
		if (duplicatePropertyRule == DuplicatePropertyRuleType.RemoveOnConflictingDuplicate)
			tweens.RemoveAll(older => config.floatProps.Exists(p => older.Tweens(target, p.name)));
		tweens.Add(tween);
		return tween;
	}

	// Engine update 200: every running tween advances by this frame's deltaTime. A tween started or
	// removed by an onComplete takes effect from the next frame.
	private static void Update()
	{
		float dt = Time.deltaTime;
		foreach (Tween tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
				continue;
			if (tween.Advance(dt))
			{
				tweens.Remove(tween);
				tween.Complete();
			}
		}
	}
}
