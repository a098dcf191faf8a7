// Plain stand-in for the Unity engine, which can't be had here: it holds only the members the
// project calls. Scene objects: GameObject, components and transforms.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Base of every engine object.</summary>
	public class Object
	{
		public virtual string name { get; set; }
	}

	/// <summary>A scene object holding a transform and components.</summary>
	public class GameObject : Object
	{
		private readonly List<Component> m_oComponents = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; private set; }

		public T AddComponent<T>() where T : Component, new()
		{
			T aComponent = new T();
			aComponent.gameObject = this;
			m_oComponents.Add(aComponent);
			return aComponent;
		}

		public T GetComponent<T>() where T : Component => m_oComponents.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() where T : Component
		{
			T aFound = GetComponent<T>();
			for (int i = 0; aFound == null && i < transform.m_oChildren.Count; ++i)
				aFound = transform.m_oChildren[i].gameObject.GetComponentInChildren<T>();
			return aFound;
		}

		// The engine poses the model here; the stand-in only accepts the call.
		public void SampleAnimation(AnimationClip clip, float time)
		{
		}

		// Calls the parameterless instance method of that name, public or not, on each component.
		public void SendMessage(string methodName)
		{
			const BindingFlags aFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Component aComponent in m_oComponents.ToArray())
			{
				for (System.Type aType = aComponent.GetType(); aType != null; aType = aType.BaseType)
				{
					MethodInfo aMethod = aType.GetMethod(methodName, aFlags, null, System.Type.EmptyTypes, null);
					if (aMethod != null)
					{
						aMethod.Invoke(aComponent, BindingFlags.DoNotWrapExceptions, null, null, null);
						break;
					}
				}
			}
		}
	}

	/// <summary>Base of everything attached to a GameObject.</summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Animation animation => GetComponent<Animation>();

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
	}

	/// <summary>A component that can be enabled.</summary>
	public class Behaviour : Component
	{
	}

	/// <summary>Base of script components.</summary>
	public class MonoBehaviour : Behaviour
	{
	}

	/// <summary>Base of data assets.</summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	/// <summary>Position, rotation and parent of a GameObject, in world space.</summary>
	public class Transform : Component
	{
		internal readonly List<Transform> m_oChildren = new List<Transform>();
		private Transform m_oParent;

		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; } = Quaternion.identity;

		public Vector3 up
		{
			get => rotation * Vector3.up;
			set => rotation = Quaternion.FromToRotation(Vector3.up, value);
		}

		public Vector3 right
		{
			get => rotation * Vector3.right;
			set => rotation = Quaternion.FromToRotation(Vector3.right, value);
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation(value);
		}

		public Transform parent
		{
			get => m_oParent;
			set
			{
				m_oParent?.m_oChildren.Remove(this);
				m_oParent = value;
				m_oParent?.m_oChildren.Add(this);
			}
		}

		// Finds a descendant by child names separated by '/'.
		public Transform Find(string name)
		{
			Transform aCurrent = this;
			foreach (string aPart in name.Split('/'))
			{
				aCurrent = aCurrent.m_oChildren.Find(c => c.name == aPart);
				if (aCurrent == null)
					return null;
			}
			return aCurrent;
		}

		public void Translate(Vector3 translation) => position += rotation * translation;
		public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);
	}

	/// <summary>A camera; the host sets the main one.</summary>
	public class Camera : Behaviour
	{
		public static Camera mainCamera { get; set; }
	}

	/// <summary>Draws a model; only its bounds are kept.</summary>
	public class Renderer : Component
	{
		public Bounds bounds { get; set; }
	}
}
