using UnityEngine;

/// <summary>
/// Base for components that keep one shared static instance of T; T must be the deriving class
/// itself.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
	// this script initiates a singleton instance for a class in which it is used 
	public static T instance { get; protected set; }

	// initialization of the singleton instance (class instance type should be passed when inheriting from this script)
	void Awake ()
	{
		// A second copy removes only this component, not its GameObject, and the first instance
		// stays.
		if (instance != null && instance != this) {
			Destroy (this);
		}else {
			instance = (T)this;
		}
	}
}
