/*
 * Keeps one instance of each popup type, created on demand from serialized prefabs that are
 * matched by their exact runtime type. OptionsPopup works differently: its instances come from a
 * pool and go back to it when hidden. GetPopup reuses an existing instance by moving it under the
 * requested parent, or creates and Inits a new one. SetTheme passes the style to the pooled
 * options popups and to every tracked instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
	public class PopupsContainer : MonoBehaviour
	{
		private RectTransform _rectTr;
		[SerializeField]
		private PopupPanel[] _popupPrefabs;
		/// <summary>
		/// The type must match exactly, so a prefab whose class derives from TPopup is not found.
		/// </summary>
		private TPopup GetPrefab<TPopup>() where TPopup : PopupPanel =>
			_popupPrefabs?.FirstOrDefault(p => typeof(TPopup) == p?.GetType()) as TPopup;

		private readonly List<PopupPanel> _popupInstances = new List<PopupPanel>();

		public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>()); 
		
		private Pool<OptionsPopup> _optionsPopupPool;
		private Pool<OptionsPopup> OptionsPopupPool =>
			_optionsPopupPool ?? (_optionsPopupPool = new Pool<OptionsPopup>(OptionsPopupConstructor));
        
		private OptionsPopup OptionsPopupConstructor()
		{
			OptionsPopup popup = Instantiate(GetPrefab<OptionsPopup>(), RectTr);
			// Each options popup returns itself to the pool whenever it is hidden.
			popup.OnHide += () => OptionsPopupPool.Return(popup);
			return popup;
		}

		public void SetTheme(IUiStyle style)
		{
			foreach (OptionsPopup op in OptionsPopupPool.GetAllPooled())
				op.SetTheme(style);
			
			foreach (PopupPanel popup in _popupInstances)
				popup.SetTheme(style);
		}

		/// <summary>
		/// Returns null until GetPopup has created an instance of that type.
		/// </summary>
		public TPopup GetPopupNullable<TPopup>()
			where TPopup : PopupPanel => _popupInstances.FirstOrDefault(p => typeof(TPopup) == p?.GetType()) as TPopup;

		public TPopup GetPopup<TPopup>() where TPopup : PopupPanel =>
			GetPopup<TPopup>(RectTr);

		/// <summary>
		/// Makes clicks on the trigger toggle the popup of that type; onShow sets the popup up each
		/// time it is shown.
		/// </summary>
		public TPopup AddPopupTrigger<TPopup>(EventTrigger trigger, Action<TPopup> onShow) where TPopup : PopupPanel
		{
			var popup = GetPopup<TPopup>();
			popup.AddTrigger(trigger, () => onShow?.Invoke(popup));
			return popup;
		}
		
		public TPopup GetPopup<TPopup>(RectTransform parent) where TPopup : PopupPanel
		{
			TPopup popup = GetPopupNullable<TPopup>();
			// A null parent falls back to the container itself.
			parent = parent ?? RectTr;
			if (popup == null)
			{
				TPopup prefab = GetPrefab<TPopup>();
				if (prefab == null)
					Debug.LogError($"Cannot find a prefab of type {typeof(TPopup)}");
				popup = Instantiate(prefab, parent);
				// Init runs only once per instance, when it is created, and never when the
				// instance is reused.
				popup.Init();
				_popupInstances.Add(popup);
				_popupInstances.TrimExcess();
			}
			else
			{
				// All callers share the one instance, so this moves it away from any earlier
				// parent.
				popup.RectTr().SetParent(parent);
			}

			return popup;
		}
	}
}
