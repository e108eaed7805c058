/*
 * Lets manager components share one lazily resolved instance: a cached reference is reused,
 * otherwise one is looked up in the scene, and in play mode one is created under the "Managers"
 * object.
 */
using System.Linq;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
	public abstract class AbstractManager : MonoBehaviour
	{
		protected abstract void Init();

		protected static T GetInstance<T>(ref T instance) where T : AbstractManager
		{
			if (instance)
			{
				return instance;
			}

			instance = FindObjectOfType<T>();

			if (instance)
			{
				return instance;
			}

			if (Application.isPlaying)
			{
				var managersGameObject = GameObject.Find("Managers");

				if (managersGameObject != null)
				{
					var managersTransform = managersGameObject.transform;
					var className = typeof(T).ToString().Split('.').LastOrDefault();
					var go = managersTransform.AddChildObject(className);

					instance = go.AddComponent<T>();
        
					// Init runs only for instances created here, not for ones found in the scene.
					instance.Init();
				}
			}

			return instance;
		}
	}
}
