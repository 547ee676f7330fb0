// Stand-in for the Unity engine: Instantiate. A GameObject is cloned with its children and components; the
// clone gets the serialized fields (public or [SerializeField], not [NonSerialized]) and every reference to an
// object inside the original hierarchy points at its counterpart in the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			Suspend();
			try
			{
				GameObject clone = CloneHierarchy(source, null, map, sources);
				foreach (Component c in sources) CopyFields(c, (Component)map[c], map);
				clone.transform.localPosition = position ?? source.transform.position;
				clone.transform.localRotation = rotation ?? source.transform.rotation;
				clone.name = source.name + "(Clone)";
			}
			finally { Resume(); }
			return (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> sources)
		{
			GameObject clone = new GameObject(source.name);
			clone._active = source._active;
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.SetParentRaw(parent);
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach (Component c in source._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(clone);
				if (c is Behaviour) ((Behaviour)copy)._enabled = ((Behaviour)c)._enabled;
				clone._components.Add(copy);
				map[c] = copy;
				sources.Add(c);
				ComponentAdded(copy);
			}
			foreach (Transform child in source.transform._children)
				if (!child._destroyed) CloneHierarchy(child.gameObject, clone.transform, map, sources);
			return clone;
		}

		static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				bool engine = t.Assembly == EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engine && !Serialized(f)) continue;
					f.SetValue(target, Remap(f.GetValue(source), map, 0));
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) return false;
			return Serializable(f.FieldType);
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == EngineAssembly) return true;
			return !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Remap(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			if (value is Array)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; ++i) copy.SetValue(Remap(source.GetValue(i), map, depth), i);
				return copy;
			}
			if (value is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(Remap(item, map, depth));
				return copy;
			}
			if (depth > 7 || (t.IsValueType && t.Assembly == EngineAssembly) || !Serializable(t)) return value;
			object clone = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : CreateLike(t);
			bool engine = t.Assembly == EngineAssembly;
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engine || Serialized(f)) f.SetValue(clone, Remap(f.GetValue(value), map, depth + 1));
			return clone;
		}

		/// <summary>
		/// As the engine's serializer leaves a new script: no serialized field is null (a string is empty, an array or
		/// list has no items, a [Serializable] class is a new object whose own fields are filled the same way).
		/// </summary>
		internal static void FillSerialized(object o, int depth)
		{
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && t.Assembly != EngineAssembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.GetValue(o) != null || !Serialized(f) || typeof(Object).IsAssignableFrom(ft)) continue;
					object value;
					if (ft == typeof(string)) value = string.Empty;
					else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsClass && !ft.IsAbstract)
					{
						value = CreateLike(ft);
						FillSerialized(value, depth + 1);
					}
					else continue;
					f.SetValue(o, value);
				}
		}

		static object CreateLike(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}
	}
}
