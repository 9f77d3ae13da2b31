// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform and the
// Inspector attributes. Behaviours are handed to PlayerLoop, which sends them their messages and runs their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		/// <summary>
		/// Destruction happens at once here, including the object's components and its coroutines,
		/// whereas Unity waits until after the current frame's update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			obj.OnDestroyed();
		}

		/// <summary>
		/// Empty in this stub: loading a level here builds the new scene without destroying the old
		/// one, so there is nothing to mark.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) {}

		internal virtual void OnDestroyed() { destroyed = true; }

		// A destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();
		readonly Transform objectTransform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name)
		{
			this.name = name;
			objectTransform = new Transform();
			objectTransform.gameObject = this;
			components.Add(objectTransform);
		}

		public GameObject(string name, params Type[] componentTypes) : this(name)
		{
			foreach (Type t in componentTypes) AddComponent(t);
		}

		public Transform transform { get { return objectTransform; } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Components named by [RequireComponent] come first; a behaviour gets Awake here (or when the scene being built is done).
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) PlayerLoop.Register(mb);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			return GetComponent(typeof(T)) as T;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		internal void RemoveComponent(Component c) { components.Remove(c); }

		public bool activeSelf { get; private set; } = true;
		public void SetActive(bool value) { activeSelf = value; }

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			foreach (Component c in components.ToArray()) Destroy(c);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		// The old shortcut to the AudioSource beside this component.
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			gameObject.RemoveComponent(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return PlayerLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			PlayerLoop.StopCoroutines(this, routine);
		}

		public void StopAllCoroutines()
		{
			PlayerLoop.StopCoroutines(this, null);
		}

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			PlayerLoop.Unregister(this);
		}
	}

	// Positions are plain values; a child's position follows its parent's.
	public class Transform : Component
	{
		Transform parentTransform;

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		/// <summary>
		/// Setting the parent keeps localPosition, so the world position moves, whereas Unity's
		/// parent setter keeps the world position. The parent's rotation and scale never apply
		/// here.
		/// </summary>
		public Transform parent { get { return parentTransform; } set { parentTransform = value; } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {}
}
