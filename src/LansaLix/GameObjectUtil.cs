using System;
using System.Collections.Generic;
using System.Text;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Helpers for GameObjects, Components and Transforms.
/// Position and scale setters take a value per axis; an axis given as float.NaN (the default)
/// keeps its current value.
/// View lists: the direct children of a root that carry a view component are the views of a
/// list. Populating shows one view per data item, in child order, cloning the first view when
/// more are needed; views left over are cleared and hidden.
/// </summary>
public static class GameObjectUtil
{
    /// <summary>
    /// Null when the object is null or a destroyed Unity object, so it can be followed by ?.
    /// </summary>
    public static T OrNull<T>(this T obj) where T : class
    {
        if (obj is UnityEngine.Object unityObject && unityObject == null)
        {
            return null;
        }
        return obj;
    }

    public static bool IsDestroyedOrInactive(this Component component)
    {
        return component == null || !component.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// True when parent is an ancestor of transform (not the transform itself).
    /// </summary>
    public static bool HasParent(this Transform transform, Transform parent)
    {
        if (transform == null || parent == null)
        {
            return false;
        }
        for (Transform current = transform.parent; current != null; current = current.parent)
        {
            if (current == parent)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the object carries the prefab's name, i.e. was most likely instantiated from it
    /// (Instantiate adds "(Clone)" to the name).
    /// </summary>
    public static bool NameMatchesPrefab(this GameObject gameObject, GameObject prefab)
    {
        if (gameObject == null || prefab == null)
        {
            return false;
        }
        const string cloneSuffix = "(Clone)";
        string name = gameObject.name;
        while (name.EndsWith(cloneSuffix, StringComparison.Ordinal))
        {
            name = name.Substring(0, name.Length - cloneSuffix.Length).TrimEnd();
        }
        return name == prefab.name;
    }

    /// <summary>
    /// The names from the scene root down to the object, joined by '/'.
    /// </summary>
    public static string GetPath(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return "null";
        }
        var path = new StringBuilder(gameObject.name);
        for (Transform current = gameObject.transform.parent; current != null; current = current.parent)
        {
            path.Insert(0, current.name + "/");
        }
        return path.ToString();
    }

    /// <summary>
    /// The world-space rectangle covered by the RectTransform (x and y of its corners).
    /// </summary>
    public static Rect GetWorldBounds(RectTransform rectTransform)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        float xMin = corners[0].x, xMax = corners[0].x, yMin = corners[0].y, yMax = corners[0].y;
        for (int i = 1; i < corners.Length; ++i)
        {
            xMin = Mathf.Min(xMin, corners[i].x);
            xMax = Mathf.Max(xMax, corners[i].x);
            yMin = Mathf.Min(yMin, corners[i].y);
            yMax = Mathf.Max(yMax, corners[i].y);
        }
        return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }

    public static void SetScale(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
    {
        transform.localScale = Merge(transform.localScale, x, y, z);
    }

    public static void SetPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
    {
        transform.position = Merge(transform.position, x, y, z);
    }

    public static void SetLocalPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
    {
        transform.localPosition = Merge(transform.localPosition, x, y, z);
    }

    public static void SetAnchoredPosition(this RectTransform rectTransform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
    {
        rectTransform.anchoredPosition3D = Merge(rectTransform.anchoredPosition3D, x, y, z);
    }

    /// <summary>
    /// Sets both the min and the max anchor on each given axis.
    /// </summary>
    public static void SetAnchors(this RectTransform rectTransform, float x = float.NaN, float y = float.NaN)
    {
        Vector2 min = rectTransform.anchorMin;
        Vector2 max = rectTransform.anchorMax;
        if (!float.IsNaN(x))
        {
            min.x = x;
            max.x = x;
        }
        if (!float.IsNaN(y))
        {
            min.y = y;
            max.y = y;
        }
        rectTransform.anchorMin = min;
        rectTransform.anchorMax = max;
    }

    public static void SetPivot(this RectTransform rectTransform, float x = float.NaN, float y = float.NaN)
    {
        Vector2 pivot = rectTransform.pivot;
        rectTransform.pivot = new Vector2(float.IsNaN(x) ? pivot.x : x, float.IsNaN(y) ? pivot.y : y);
    }

    /// <summary>
    /// Moves the world position by the given amounts.
    /// </summary>
    public static void AdjustPosition(this Transform transform, float x = 0f, float y = 0f, float z = 0f)
    {
        transform.position += new Vector3(x, y, z);
    }

    /// <summary>
    /// Reparents the transform; its local scale is the same afterwards.
    /// </summary>
    public static void SetParentKeepLocalScale(this Transform transform, Transform parent, bool worldPositionStays = true)
    {
        Vector3 localScale = transform.localScale;
        transform.SetParent(parent, worldPositionStays);
        transform.localScale = localScale;
    }

    /// <summary>
    /// Shows one view per item and calls its Set(item, index). Returns the views in use.
    /// </summary>
    public static List<TView> PopulateViewList<TData, TView>(this Component root, IEnumerable<TData> data)
        where TView : Component, IDataView<TData>
    {
        return Populate<TData, TView>(root, data, (view, item, index) => view.Set(item, index), view => view.Clear());
    }

    /// <summary>
    /// Shows one view per item and calls its Set(item, helper, index). Returns the views in use.
    /// </summary>
    public static List<TView> PopulateViewList<TData, TView, THelper>(this Component root, IEnumerable<TData> data, THelper helper)
        where TView : Component, IDataView<TData, THelper>
    {
        return Populate<TData, TView>(root, data, (view, item, index) => view.Set(item, helper, index), view => view.Clear());
    }

    /// <summary>
    /// Like PopulateViewList for views that are not IDataViews: populate is called with the view,
    /// the item and its index, clear with each view left over.
    /// </summary>
    public static List<TView> GenericPopulateViewList<TData, TView>(this Component root, IEnumerable<TData> data,
        Action<TView, TData, int> populate, Action<TView> clear)
        where TView : Component
    {
        return Populate(root, data, populate, clear);
    }

    /// <summary>
    /// Clears and hides every view under the root.
    /// </summary>
    public static void ClearViewList<TView>(this Component root) where TView : Component, IDataViewBase
    {
        if (root == null)
        {
            return;
        }
        foreach (var view in GetViews<TView>(root.transform))
        {
            view.Clear();
            view.gameObject.SetActive(false);
        }
    }

    private static List<TView> Populate<TData, TView>(Component root, IEnumerable<TData> data,
        Action<TView, TData, int> populate, Action<TView> clear)
        where TView : Component
    {
        var used = new List<TView>();
        if (root == null)
        {
            return used;
        }

        Transform parent = root.transform;
        var items = data != null ? new List<TData>(data) : new List<TData>();
        List<TView> views = GetViews<TView>(parent);

        if (items.Count > views.Count)
        {
            if (views.Count == 0)
            {
                Log.Error(LogGroups.UI, $"PopulateViewList: {GetPath(root.gameObject)} has no {typeof(TView).Name} child to copy; {items.Count} items not shown.");
            }
            else
            {
                TView template = views[0];
                while (views.Count < items.Count)
                {
                    views.Add(UnityEngine.Object.Instantiate(template, parent));
                }
            }
        }

        for (int i = 0; i < views.Count; ++i)
        {
            TView view = views[i];
            if (i < items.Count)
            {
                view.gameObject.SetActive(true);
                populate(view, items[i], i);
                used.Add(view);
            }
            else
            {
                clear?.Invoke(view);
                view.gameObject.SetActive(false);
            }
        }
        return used;
    }

    private static List<TView> GetViews<TView>(Transform parent) where TView : Component
    {
        var views = new List<TView>(parent.childCount);
        for (int i = 0; i < parent.childCount; ++i)
        {
            TView view = parent.GetChild(i).GetComponent<TView>();
            if (view != null)
            {
                views.Add(view);
            }
        }
        return views;
    }

    private static Vector3 Merge(Vector3 current, float x, float y, float z)
    {
        return new Vector3(float.IsNaN(x) ? current.x : x, float.IsNaN(y) ? current.y : y, float.IsNaN(z) ? current.z : z);
    }
}
