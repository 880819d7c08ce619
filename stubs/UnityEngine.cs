// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that the plugin,
// the other stand-ins and the example call. Positions are plain translations, with no rotation or scale.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Components live in their GameObject's list, the first always its Transform or RectTransform, and
/// Awake runs as each is added; SendMessage is how frames are driven. RectTransform works out rect
/// and localPosition from its parent's rect on every read, so resizing a parent moves its children
/// at once. Instantiate clones a tree and points references between copied objects at the copies;
/// Destroy flags objects so that they compare equal to null.
/// </summary>
public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public float xMin => x;
    public float xMax => x + width;
    public float yMin => y;
    public float yMax => y + height;
    public Vector2 center => new Vector2(x + (width / 2f), y + (height / 2f));
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public static class Mathf
{
    /// <summary>
    /// A fixed 1e-5 tolerance here; Unity's Approximately scales its tolerance with the larger
    /// magnitude of the two values.
    /// </summary>
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;

    public static float Max(float a, float b) => Math.Max(a, b);

    public static float Ceil(float value) => MathF.Ceiling(value);

    public static int CeilToInt(float value) => (int)MathF.Ceiling(value);
}

public class Object
{
    public string name;
    private bool _destroyed;

    // A destroyed object compares equal to null, as in the engine.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a._destroyed;
        bool bNull = b is null || b._destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o && this == o;

    public override int GetHashCode() => base.GetHashCode();

    // Copies the whole hierarchy under parent; references between copied objects point to the copies.
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        // Unlike Unity, no Awake runs on the copies.
        var copies = new Dictionary<Object, Object>();
        GameObject copy = CopyTree(original, copies);
        foreach (Object made in copies.Values)
        {
            for (Type type = made.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(made) is Object target && copies.TryGetValue(target, out Object mapped))
                    {
                        field.SetValue(made, mapped);
                    }
                }
            }
        }

        copy.transform.SetParent(parent);
        return copy;
    }

    private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies)
    {
        var copy = (GameObject)original.MemberwiseClone();
        copy._components = new List<Component>();
        copies[original] = copy;
        foreach (Component component in original._components)
        {
            Component made = component.Copy();
            made.gameObject = copy;
            copy._components.Add(made);
            copies[component] = made;
        }

        for (int i = 0; i < original.transform.childCount; i++)
        {
            CopyTree(original.transform.GetChild(i).gameObject, copies).transform.SetParent(copy.transform);
        }

        return copy;
    }

    // Marks the object, and a GameObject's whole hierarchy, destroyed and takes it out of its parent.
    public static void Destroy(Object obj)
    {
        // Unity defers destruction until after the current frame's updates; here it takes effect
        // at once, and a destroyed component stays in its GameObject's list, where GetComponent
        // still returns it.
        if (obj is GameObject gameObject)
        {
            gameObject.transform.SetParent(null);
            foreach (Component component in gameObject.transform.GetComponentsInChildren<Component>(true))
            {
                component._destroyed = true;
                component.gameObject._destroyed = true;
            }
        }

        obj._destroyed = true;
    }
}

public sealed class GameObject : Object
{
    internal List<Component> _components = new List<Component>();

    // A RectTransform among the components replaces the plain Transform.
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        foreach (Type type in components.Where(type => type != typeof(RectTransform)))
        {
            AddComponent(type);
        }
    }

    public Transform transform => (Transform)_components[0];

    public bool activeSelf { get; private set; } = true;

    /// <summary>
    /// Only sets the flag: Unity would also run OnEnable or OnDisable on the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    private Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        _components.Add(component);
        Call(component, "Awake");
        return component;
    }

    public void SendMessage(string methodName)
    {
        // A method that no behaviour has is skipped silently here, where Unity's default options
        // report an error for a missing receiver.
        foreach (MonoBehaviour behaviour in _components.OfType<MonoBehaviour>().ToList())
        {
            Call(behaviour, methodName);
        }
    }

    private static void Call(Component component, string methodName)
    {
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    internal virtual Component Copy() => (Component)MemberwiseClone();

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    // Itself included, depth first.
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(transform);
        return found.ToArray();

        void Collect(Transform current)
        {
            if (!includeInactive && !current.gameObject.activeSelf)
            {
                return;
            }

            found.AddRange(current.gameObject._components.OfType<T>());
            for (int i = 0; i < current.childCount; i++)
            {
                Collect(current.GetChild(i));
            }
        }
    }

    // Itself included, then upward.
    public T GetComponentInParent<T>() where T : Component
    {
        for (Transform current = transform; current != null; current = current.parent)
        {
            T component = current.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
}

public class Transform : Component
{
    private Transform _parent;
    private List<Transform> _children = new List<Transform>();
    private Vector3 _localPosition;

    // Each copy starts outside any parent and with its own child list.
    internal override Component Copy()
    {
        var copy = (Transform)base.Copy();
        copy._parent = null;
        copy._children = new List<Transform>();
        return copy;
    }

    public Transform parent => _parent;

    public int childCount => _children.Count;

    /// <summary>
    /// Keeps the local position, so the world position follows the new parent; Unity's SetParent
    /// keeps the world position by default.
    /// </summary>
    public void SetParent(Transform parent)
    {
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
    }

    public Transform GetChild(int index) => _children[index];

    public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

    public bool IsChildOf(Transform parent)
    {
        for (Transform current = this; current != null; current = current._parent)
        {
            if (current == parent)
            {
                return true;
            }
        }

        return false;
    }

    public virtual Vector3 localPosition
    {
        get => _localPosition;
        set => _localPosition = value;
    }

    public Vector3 position => _parent == null ? localPosition : _parent.TransformPoint(localPosition);

    public Vector3 TransformPoint(Vector3 point) => position + point;

    public Vector3 InverseTransformPoint(Vector3 point) => point - position;
}

// Laid out as the engine does, from the parent's rect: a stretched axis takes the parent's size plus
// sizeDelta, and localPosition is anchoredPosition plus the anchors' reference point.
public sealed class RectTransform : Transform
{
    public enum Axis
    {
        Horizontal,
        Vertical,
    }

    public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta;
    public Vector2 anchoredPosition;

    private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : default;

    public Rect rect
    {
        get
        {
            Rect parentRect = ParentRect;
            float width = sizeDelta.x + ((anchorMax.x - anchorMin.x) * parentRect.width);
            float height = sizeDelta.y + ((anchorMax.y - anchorMin.y) * parentRect.height);
            return new Rect(-pivot.x * width, -pivot.y * height, width, height);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        Rect parentRect = ParentRect;
        if (axis == Axis.Horizontal)
        {
            sizeDelta.x = size - ((anchorMax.x - anchorMin.x) * parentRect.width);
        }
        else
        {
            sizeDelta.y = size - ((anchorMax.y - anchorMin.y) * parentRect.height);
        }
    }

    private Vector2 AnchorReference
    {
        get
        {
            Rect parentRect = ParentRect;
            return new Vector2(
                parentRect.x + ((anchorMin.x + ((anchorMax.x - anchorMin.x) * pivot.x)) * parentRect.width),
                parentRect.y + ((anchorMin.y + ((anchorMax.y - anchorMin.y) * pivot.y)) * parentRect.height));
        }
    }

    public override Vector3 localPosition
    {
        get
        {
            Vector2 reference = AnchorReference;
            return new Vector3(reference.x + anchoredPosition.x, reference.y + anchoredPosition.y, 0f);
        }
        set
        {
            Vector2 reference = AnchorReference;
            anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
        }
    }
}

public sealed class Canvas : Behaviour
{
    // The topmost canvas above, itself included.
    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform current = transform.parent; current != null; current = current.parent)
            {
                root = current.GetComponent<Canvas>() ?? root;
            }

            return root;
        }
    }
}

public sealed class Animator : Behaviour
{
    private Dictionary<string, bool> _bools = new Dictionary<string, bool>();

    internal override Component Copy()
    {
        var copy = (Animator)base.Copy();
        copy._bools = new Dictionary<string, bool>(_bools);
        return copy;
    }

    /// <summary>
    /// Any name is stored here; Unity's Animator warns and ignores a parameter its controller
    /// doesn't define.
    /// </summary>
    public void SetBool(string name, bool value) => _bools[name] = value;

    public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
}

public sealed class Sprite : Object
{
}

public sealed class Material : Object
{
}
