/*
 * Holds Inspector references for one compact weather entry: day header, main icon, temperature,
 * and wind, precipitation and wave-height icon/text pairs. No behaviour.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.WeatherWidget
{
	/// <summary>
	/// Marks the class as used for JetBrains code analysis.
	/// </summary>
	[UsedImplicitly]
	public class SmallWeatherWidgetPrefab : MonoBehaviour
	{
		[SerializeField] private Text DayHeader;
		[SerializeField] private Image MainIcon;
		[SerializeField] private Text Temperature;
		[SerializeField] private Image WindSpeedIcon;
		[SerializeField] private Text WindSpeedText;
		[SerializeField] private Image PrecipitationIcon;
		[SerializeField] private Text PrecipitationText;
		[SerializeField] private Image WaveHeightIcon;
		[SerializeField] private Text WaveHeightText;
	}
}
