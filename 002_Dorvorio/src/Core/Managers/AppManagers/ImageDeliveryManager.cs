/*
 * Downloads an image from a URL on a coroutine started by the singleton manager, turns it into a
 * centred sprite for the success callback, or passes the error text to the error callback, which
 * falls back to logging.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
	public class ImageDeliveryManager : AbstractManager
	{
		private static ImageDeliveryManager _instance;
		
		// Singleton
		public static ImageDeliveryManager Instance{
			get { return GetInstance(ref _instance); }
		}
		
		protected override void Init()
		{
		}
		
		public void DownloadImage(string url, Action<Sprite> onSuccess, Action<string> onError = null){
			StartCoroutine(DownloadImageCoroutine(url, onSuccess, onError));
		}

		private IEnumerator DownloadImageCoroutine(string url, Action<Sprite> onSuccess, Action<string> onError = null)
		{
			var www = new WWW(url);
			yield return www;
			if(www.error == null){				
				Texture2D decoded = www.texture;
				// The response's own texture is destroyed and the image is loaded again into this
				// DXT1 texture with no mipmaps.
				Texture2D tex = new Texture2D(decoded.width,decoded.height,TextureFormat.DXT1,false);
				UnityEngine.Object.Destroy(decoded);
				www.LoadImageIntoTexture(tex);
				
				Rect rec = new Rect(0, 0, tex.width, tex.height);
				Sprite sprite = Sprite.Create(tex,rec,new Vector2(0.5f,0.5f), 100);
				onSuccess(sprite);
			}else{
				onError ??= LogError;

				onError(www.error);
			}
			www.Dispose();
		}
		
		private static void LogError(string error){
			Debug.Log("Error: " + error);
		}
		
	}
}
