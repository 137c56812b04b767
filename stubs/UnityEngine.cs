// Stand-in for the Unity engine (UnityEngine): plain objects, components and coroutines that run as
// game time advances; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	private bool m_destroyed;
	public virtual string name { get; set; }

	public static implicit operator bool(Object obj) => obj != null && !obj.m_destroyed;

	/// <summary>
	/// Takes effect at once and leaves child objects alive. Unity destroys at the end of the
	/// current frame and destroys the children too.
	/// </summary>
	public static void Destroy(Object obj)
	{
		obj.m_destroyed = true;
		if (obj is Component component)
			component.gameObject.m_components.Remove(component);
		else if (obj is GameObject go)
			Array.ForEach(go.m_components.ToArray(), Destroy);
	}
}

public class ScriptableObject : Object { }

public class Sprite : Object { }

public class GameObject : Object
{
	internal readonly List<Component> m_components = new();
	public Transform transform { get; }

	public GameObject(string name)
	{
		this.name = name;
		transform = AddComponent<Transform>();
	}

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	/// <summary>Like the engine, runs the component's Awake at once.</summary>
	public Component AddComponent(Type type)
	{
		var component = (Component)Activator.CreateInstance(type);
		component.gameObject = this;
		m_components.Add(component);
		type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
		return component;
	}

	public T GetComponent<T>() => (T)(object)m_components.Find(c => c is T);

	public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public override string name { get => gameObject.name; set => gameObject.name = value; }

	public T GetComponent<T>() => gameObject.GetComponent<T>();

	public T GetComponentInParent<T>()
	{
		for (var t = transform; t; t = t.parent)
			if (t.gameObject.TryGetComponent<T>(out var found))
				return found;
		return default;
	}
}

public class Transform : Component
{
	public Vector3 position;
	public Quaternion rotation;
	public Transform parent;
}

public class Coroutine
{
	internal MonoBehaviour m_owner;
	internal IEnumerator m_routine;
	internal float m_resumeAt;
}

public class WaitForSeconds(float seconds)
{
	public readonly float m_seconds = seconds;
}

public class WaitUntil(Func<bool> predicate)
{
	public readonly Func<bool> m_predicate = predicate;
}

public static class Time
{
	/// <summary>
	/// Changes only when MonoBehaviour.Advance is called, unlike Unity, where the engine advances
	/// it each frame.
	/// </summary>
	public static float time;
}

public class MonoBehaviour : Component
{
	private static readonly List<Coroutine> s_running = new();

	/// <summary>Runs the routine to its first yield now; the rest runs in <see cref="Advance"/>.</summary>
	public Coroutine StartCoroutine(IEnumerator routine)
	{
		var coroutine = new Coroutine { m_owner = this, m_routine = routine };
		s_running.Add(coroutine);
		Step(coroutine);
		return coroutine;
	}

	public void StopCoroutine(Coroutine coroutine) => s_running.Remove(coroutine);

	private static void Step(Coroutine c)
	{
		if (!c.m_routine.MoveNext())
			s_running.Remove(c);
		else if (c.m_routine.Current is WaitForSeconds wait)
			c.m_resumeAt = Time.time + wait.m_seconds;
	}

	/// <summary>Game time passes in frames of a tenth of a second.</summary>
	public static void Advance(float seconds)
	{
		for (var end = Time.time + seconds; Time.time < end;)
		{
			Time.time = Math.Min(Time.time + 0.1f, end);
			foreach (var c in s_running.ToArray())
			{
				if (!c.m_owner)
					s_running.Remove(c);
				else if (c.m_routine.Current is WaitUntil until ? until.m_predicate() : Time.time >= c.m_resumeAt)
					Step(c);
			}
		}
	}
}

public struct Vector3
{
	public float x, y, z;

	public static float Distance(Vector3 a, Vector3 b) =>
		MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
}

public struct Quaternion { }

public static class Mathf
{
	public static int CeilToInt(float f) => (int)Math.Ceiling(f);

	public static int RoundToInt(float f) => (int)Math.Round(f);
}

public enum KeyCode
{
	LeftAlt,
}
