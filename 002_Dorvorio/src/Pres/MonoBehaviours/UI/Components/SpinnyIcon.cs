/*
 * Rotates this object's RectTransform clockwise about Z each frame by SpinSpeed degrees per
 * second, frame-rate independent.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components {
public class SpinnyIcon : MonoBehaviour {
	public float SpinSpeed = 400f;
	RectTransform _rectTr;
	public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
	[UsedImplicitly]
	void Update() {
		RectTr.localEulerAngles += Vector3.back * SpinSpeed * Time.deltaTime;
	}
}
}
