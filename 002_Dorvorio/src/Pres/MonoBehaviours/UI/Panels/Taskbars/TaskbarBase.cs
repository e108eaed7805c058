/*
 * Base for a bar pinned by its top edge that fades in or out and animates its height between zero
 * and the subclass's TaskbarHeight. SetActive updates the fader, the height tween and IsActive
 * together, and ActiveHeight follows the live height on every tween update.
 */
using DG.Tweening;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using JetBrains.Annotations;
using UnityEngine;
using static Dorvorio.Pres.Utils.GameObjectExtensions;
using static Dorvorio.Pres.Utils.RectTransformExtensions;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
	public abstract class TaskbarBase : MonoBehaviour
	{
		public abstract float TaskbarHeight { get; }
		public const float StandardHeight = 24;
		
		public RectTransform RectTr => _rectTr ??= gameObject.EnsureComponent<RectTransform>();
		private RectTransform _rectTr;
		
		public FadeableElement Fader => _fader ??= gameObject.EnsureComponent<FadeableElement>();

		private FadeableElement _fader;
		public readonly FloatWatchable ActiveHeight = new FloatWatchable();
		protected float TargetHeight { get; private set; }
		public readonly BoolWatchable IsActive = new BoolWatchable();

		private Tweener _heightTween;
		
		
		
		[UsedImplicitly]
		private void Start() {
			// A pivot at the top centre keeps the top edge fixed, so height changes grow or shrink
			// the bar downward.
			RectTr.pivot = new Vector2(0.5f, 1);
		}

		public void SetActive( bool active ) {
			Fader.SetVisible( active );
			SetHeight( active ? TaskbarHeight : 0 );
			IsActive.Value = active;
		}

		protected void SetHeight( float height ) {
			TargetHeight = height;
			// Killing the running tween lets a quick toggle restart from the current height, and
			// the width delta tweens to zero.
			_heightTween?.Kill();
			_heightTween = RectTr
				.DOSizeDelta( Vector2.up * height, 0.2f )
				.OnUpdate( () => ActiveHeight.Value = RectTr.Height() );
		}
	}
}
