// A plain stand-in for the Unity engine, not the engine: only the members that src/, example/ and
// tests/ call, so that the scripts build and run outside Unity. GameObject.AddComponent calls the
// new component's Awake, as the engine does; on an inactive object, Awake waits for SetActive(true).
// Physics.OverlapBoxNonAlloc is axis-aligned: its orientation is not applied. Gizmos.DrawLine prints
// one line to standard output.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  public struct Vector2
  {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public float sqrMagnitude => x * x + y * y + z * z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public override string ToString() => $"({x}, {y}, {z})";
  }

  public struct Vector4
  {
    public float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
  }

  public struct Quaternion
  {
    public float x, y, z, w;
    public static Quaternion identity => new Quaternion { w = 1 };
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
  }

  public struct LayerMask
  {
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
  }

  public struct Bounds
  {
    public Vector3 center, size;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    public Vector3 extents => size * 0.5f;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
  }

  public static class Mathf
  {
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Max(float a, float b) => Math.Max(a, b);
  }

  /// <summary>
  /// The stand-in's window; a run sets its size.
  /// </summary>
  public static class Screen
  {
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class AddComponentMenuAttribute : Attribute
  {
    public AddComponentMenuAttribute(string menuName, int order) { }
  }

  public class GameObject
  {
    public string name;
    public int layer;
    public Transform transform;
    private readonly List<Component> components = new List<Component>();
    private readonly List<Component> asleep = new List<Component>();
    private bool active = true;

    public GameObject(string name)
    {
      this.name = name;
      transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
      var component = new T { gameObject = this };
      components.Add(component);
      if (component is Collider collider)
        Physics.colliders.Add(collider);
      asleep.Add(component);
      SetActive(active);
      return component;
    }

    public void SetActive(bool value)
    {
      active = value;
      if (!active)
        return;
      foreach (var component in asleep)
        component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
      asleep.Clear();
    }

    public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;
  }

  public class Component
  {
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
  }

  public class MonoBehaviour : Component { }

  public class Transform : Component
  {
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    private readonly List<Transform> children = new List<Transform>();
    private Transform parent;

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent)
    {
      this.parent?.children.Remove(this);
      this.parent = parent;
      parent?.children.Add(this);
    }
  }

  public abstract class Collider : Component
  {
    public abstract Bounds bounds { get; }
  }

  public class BoxCollider : Collider
  {
    public Vector3 size = new Vector3(1, 1, 1);
    public override Bounds bounds => new Bounds(transform.position, size);
  }

  public static class Physics
  {
    internal static readonly List<Collider> colliders = new List<Collider>();

    /// <summary>
    /// Writes the colliders on a layer in layerMask whose bounds overlap the box into results, up to
    /// its length, and returns how many it wrote.
    /// </summary>
    public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask)
    {
      var count = 0;
      foreach (var collider in colliders)
      {
        var b = collider.bounds;
        var d = b.center - center;
        if (count < results.Length && (layerMask & 1 << collider.gameObject.layer) != 0 &&
            Math.Abs(d.x) < halfExtents.x + b.extents.x &&
            Math.Abs(d.y) < halfExtents.y + b.extents.y &&
            Math.Abs(d.z) < halfExtents.z + b.extents.z)
          results[count++] = collider;
      }
      return count;
    }
  }

  /// <summary>
  /// The scene view's stand-in: each line drawn is printed with both ends and the current colour.
  /// </summary>
  public static class Gizmos
  {
    public static Color color { get; set; }
    public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"gizmo line {from} -> {to} {color}");
  }
}
