using System.Collections.Generic;
using UnityEngine;

namespace VELVIZO.ZenroLix;

/// <summary>Builds models from primitives.</summary>
internal static class Models
{
    private static GameObject _root;
    private static readonly Dictionary<string, Material> Mats = new();

    /// <summary>A hidden holder kept across scene loads, where templates wait.</summary>
    public static Transform Root
    {
        get
        {
            if (_root == null)
            {
                _root = new GameObject("VELVIZO_Templates");
                Object.DontDestroyOnLoad(_root);
                _root.SetActive(false);
            }
            return _root.transform;
        }
    }

    /// <summary>An empty parentless object to build a model under.</summary>
    public static GameObject NewRoot(string name) => new GameObject(name);

    /// <summary>One material per name.</summary>
    public static Material Mat(string name, Color color, float emi = 0f, float smooth = 0.2f)
    {
        if (Mats.TryGetValue(name, out var m) && m != null) return m;
        m = new Material(Shader.Find("Standard")) { name = name, color = color };
        m.SetFloat("_Glossiness", smooth);
        if (emi > 0f)
        {
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", color * emi);
        }
        return Mats[name] = m;
    }

    /// <summary>A primitive under parent at that local position, rotation and scale. Its collider is removed unless collide.</summary>
    public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 size, Material mat,
                                  Vector3? euler = null, bool collide = false)
    {
        var go = GameObject.CreatePrimitive(type);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        go.transform.localRotation = Quaternion.Euler(euler ?? Vector3.zero);
        go.transform.localScale = size;
        go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        if (!collide) Object.DestroyImmediate(go.GetComponent<Collider>());
        return go;
    }

    /// <summary>A cube with no collider.</summary>
    public static GameObject Box(Transform parent, Vector3 pos, Vector3 size, Material mat) =>
        Prim(PrimitiveType.Cube, parent, pos, size, mat);

    /// <summary>A cylinder of that radius and length, standing up, with no collider. The primitive is 2 m tall.</summary>
    public static GameObject Rod(Transform parent, Vector3 centre, float radius, float length, Material mat) =>
        Prim(PrimitiveType.Cylinder, parent, centre, new Vector3(radius * 2f, length * 0.5f, radius * 2f), mat);
}
