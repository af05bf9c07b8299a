/*
 * Extension helpers for GameObjects and Transforms: converting positions between a y-down,
 * edge-anchored coordinate space and world space, reading renderer sizes and colors, rescaling in
 * place, loading sprites through Game.LoadStreamImage, setting sorting layers recursively, and
 * collecting children. Pos3, Pos2, Width, Height and ScaleTo's measurements read Renderer bounds,
 * so Pos3, Pos2, Width and Height need a Renderer on the object.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameExtention
{
    public static Vector3 Pos3(this GameObject arg, float x, float y)
    {
        Vector3 size = arg.GetComponent<Renderer>().bounds.size;
        Vector3 result = new Vector3(x, y, arg.transform.position.z);

        // Converts a y-down top-left corner into a world center position; e.g. a 100x50 sprite at
        // (0, 0) gives x = 0 - (640 - 50) = -590 and y = 0 + (360 - 25) = 335, keeping the current
        // z.
        result.x -= (640f - size.x / 2);
        result.y = -result.y;
        result.y += (360f - size.y / 2);

        return result;
    }

    public static Vector2 Pos2(this GameObject arg, Vector3 pos)
    {
        Vector3 size = arg.GetComponent<Renderer>().bounds.size;
        Vector2 result = new Vector2(pos.x, pos.y);

        // Undoes Pos3 step by step, so (-590, 335) for the same 100x50 sprite maps back to (0, 0);
        // z is dropped.
        result.x += (640 - size.x / 2);
        result.y -= (360 - size.y / 2);
        result.y = -result.y;

        return result;
    }

    public static float Width(this GameObject arg)
    {
        return arg.GetComponent<Renderer>().bounds.size.x;
    }

    public static float Height(this GameObject arg)
    {
        return arg.GetComponent<Renderer>().bounds.size.y;
    }

    public static float X(this GameObject arg)
    {
        return arg.transform.position.x;
    }

    public static float Y(this GameObject arg)
    {
        return arg.transform.position.y;
    }

    public static float Z(this GameObject arg)
    {
        return arg.transform.position.z;
    }

    public static void SetZ(this GameObject arg, float z)
    {
        Vector3 pos = arg.transform.position;

        pos.z = z;
        arg.transform.position = pos;
    }

    public static void ScaleTo(this GameObject arg, Vector3 scale)
    {
        // Without a Renderer the scale is not applied at all.
        if (arg.GetComponent<Renderer>() != null)
        {
            float width1 = arg.Width();
            float height1 = arg.Height();

            arg.transform.localScale = scale;

            float width2 = arg.Width();
            float height2 = arg.Height();

            // Scaling happens around the pivot, so shifting by half the size change (right by x,
            // down by y, along the object's own axes) keeps the top-left corner still; e.g.
            // growing from 2 to 4 units wide moves it +1 in x.
            arg.transform.Translate(new Vector3((width2 - width1) / 2, -(height2 - height1) / 2, 0));
        }
    }

    public static void SetTexture(this GameObject arg, string tex)
    {
        Texture2D texture = Game.LoadStreamImage(tex, true);
        // The sprite uses the whole texture, a centered pivot and 100 pixels per unit.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);

        arg.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public static void SetTexture(this SpriteBase arg, string tex)
    {
        Texture2D texture = Game.LoadStreamImage(tex, true);
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);

        arg.gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public static Color GetColor(this GameObject arg)
    {
        // A SpriteRenderer's tint color is preferred; with no Renderer at all the result is
        // transparent black (all components zero).
        if (arg.GetComponent<SpriteRenderer>() != null)
        {
            return arg.GetComponent<SpriteRenderer>().color;
        }
        else if (arg.GetComponent<Renderer>() != null)
        {
            return arg.GetComponent<Renderer>().material.color;
        }

        return new Color();
    }

    public static void SetColor(this GameObject arg, Color color)
    {
        if (arg.GetComponent<SpriteRenderer>() != null)
        {
            arg.GetComponent<SpriteRenderer>().color = color;
        }
        else if (arg.GetComponent<Renderer>() != null)
        {
            arg.GetComponent<Renderer>().material.color = color;
        }
    }

    public static void SetAlpha(this GameObject arg, float alpha)
    {
        // This always goes through material.color, even for a SpriteRenderer, so it does not
        // change the tint that SetColor writes there.
        if (arg.GetComponent<Renderer>() != null)
        {
            Color color = arg.GetComponent<Renderer>().material.color;

            color.a = alpha;
            arg.GetComponent<Renderer>().material.color = color;
        }
    }

    public static float GetAlpha(this GameObject arg)
    {
        if (arg.GetComponent<Renderer>() != null)
        {
            return arg.GetComponent<Renderer>().material.color.a;
        }

        // Objects without a Renderer report an alpha of 0.
        return 0;
    }

    public static void SetLayer(this Transform arg, int sortingOrder, string layerName = "Default")
    {
        // Enumerating a Transform yields only its direct children; the recursion below reaches
        // deeper levels, and arg's own Renderer is left untouched.
        foreach (object obj in arg)
        {
            Transform child = null;

            if (obj is Transform)
            {
                child = (Transform)obj;

                Renderer child_renderer;

                if ((child_renderer = child.GetComponent<Renderer>()) != null)
                {
                    child_renderer.sortingLayerName = layerName;
                    child_renderer.sortingOrder = sortingOrder;
                }

                if (child.childCount != 0)
                {
                    child.SetLayer(sortingOrder, layerName);
                }
            }
        }
    }

    public static V GetOrDefault<K, V>(this Dictionary<K, V> dic, K key, V defaultValue)
    {
        V value;

        // A missing key yields defaultValue without adding it to the dictionary.
        return (dic.TryGetValue(key, out value) == true) ? value : defaultValue;
    }

    public static GameObject[] GetChildren(this Transform t)
    {
        // Only direct children are returned, in sibling order.
        GameObject[] children = new GameObject[t.childCount];

        for(int i=0; i< t.childCount; i++)
        {
            children[i] = t.GetChild(i).gameObject;
        }

        return children;
    }

    public static V[] GetChildrenComponent<V>(this Transform t)
    {
        V[] children = new V[t.childCount];

        for (int i = 0; i < t.childCount; i++)
        {
            // Children lacking a V component leave a null entry, so the array length always equals
            // childCount.
            children[i] = t.GetChild(i).gameObject.GetComponent<V>();
        }

        return children;
    }
}
