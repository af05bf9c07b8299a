// Stand-in for Unity's JsonUtility: the public fields of [Serializable] classes, their arrays and
// lists and nested classes, as Unity writes them (no dictionaries, no arrays of arrays), written
// and read through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                chain.Insert(0, b);
            // Takes public instance fields only, base class first; unlike Unity, private fields
            // marked [SerializeField] are left out and public fields marked [NonSerialized] are
            // kept.
            return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && Supported(f.FieldType));
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray)
                return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        static bool Plain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || Attribute.IsDefined(t, typeof(SerializableAttribute)) && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null
                || t.IsValueType && t.Namespace == "UnityEngine";
        }

        static bool Supported(Type t)
        {
            Type e = ElementType(t);
            return e != null ? Plain(e) : Plain(t);
        }

        static JsonNode Write(object value, Type t)
        {
            if (t == typeof(string))
                return JsonValue.Create((string)value ?? "");
            if (t.IsEnum)
                return JsonValue.Create(Convert.ToInt64(value));
            if (t.IsPrimitive)
                return JsonSerializer.SerializeToNode(value, t);
            Type e = ElementType(t);
            if (e != null)
            {
                var array = new JsonArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                        array.Add(Write(item, e));
                return array;
            }
            if (value == null)
                value = Activator.CreateInstance(t, true);
            var obj = new JsonObject();
            foreach (FieldInfo f in Fields(t))
                obj[f.Name] = Write(f.GetValue(value), f.FieldType);
            return obj;
        }

        static object Read(JsonNode node, Type t, object existing)
        {
            if (node == null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsEnum)
                return Enum.ToObject(t, node.GetValue<long>());
            if (t == typeof(string) || t.IsPrimitive)
                return node.Deserialize(t);
            Type e = ElementType(t);
            if (e != null)
            {
                var items = node.AsArray().Select(n => Read(n, e, null)).ToArray();
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(e, items.Length);
                    for (int i = 0; i < items.Length; i++)
                        a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            object target = existing ?? Activator.CreateInstance(t, true);
            Overwrite(node.AsObject(), target);
            return target;
        }

        static void Overwrite(JsonObject json, object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (json.TryGetPropertyValue(f.Name, out JsonNode node))
                    f.SetValue(target, Read(node, f.FieldType, f.GetValue(target)));
            }
        }

        public static string ToJson(object obj)
        {
            return obj == null ? "" : Write(obj, obj.GetType()).ToJsonString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            Overwrite(JsonNode.Parse(json).AsObject(), objectToOverwrite);
        }
    }
}
