/*
 * Binds a Unity slider to the shared timeline. InitWidget takes the timeline's year range as the
 * slider bounds, starts the slider at the current year and subscribes to year changes. When the
 * year changes elsewhere, the label updates and the handle tweens to the new year. When the user
 * drags the slider, its value is cut to a whole year and passed to the timeline. The two input
 * fields reset the slider bounds from typed years or dates.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.HistorySlider {
    public class HistorySliderWidget : UiWidget {
        [SerializeField]
        private Slider TimeSlider;
        [SerializeField]
        private Image Background;
        [SerializeField]
        private Image SliderHandle;
        [SerializeField]
        private Text SliderButtonText;
        [SerializeField]
        private InputField FromDateInputField;
        [SerializeField]
        private InputField ToDateInputField;
        private Timeline _timeline;

        protected override UiWidget InitWidget()
        {
            _timeline = UiManager.Instance.Timeline;
            _timeline.CurrentYearChanged += UpdateSliderButtonText;
            _timeline.CurrentYearChanged += MoveSliderButtonToCurrentYear;
            var fromYear = _timeline.YearRange.From;
            var toYear = _timeline.YearRange.To;
            // The range is set before the value because the slider clamps its value to its current
            // bounds, so a year such as 1990 would otherwise be clamped by the old range.
            TimeSlider.minValue = fromYear;
            TimeSlider.maxValue = toYear;
            TimeSlider.value = _timeline.CurrentYear;
            // The listener is added after the initial value is set, so setting up the widget does
            // not call SelectYear.
            TimeSlider.onValueChanged.AddListener(OnSliderValueChanged);
            FromDateInputField.text = fromYear.ToStringInvariant();
            ToDateInputField.text = toYear.ToStringInvariant();
            ToDateInputField.text = toYear.ToStringInvariant();
            // The subscriptions only fire on later changes, so the label is filled in once here.
            UpdateSliderButtonText();
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        protected override void SetTheme2(IUiStyle style) {

            TimeSlider.SetSelectableFontFromTheme(style);
            SliderHandle.color = style.UiActivePrimary;
            Background.color = style.UiDark;
            FromDateInputField.SetSelectableFontFromTheme(style);
            ToDateInputField.SetSelectableFontFromTheme(style);
        }

        public void UpdateFromDate(InputField input) {
            // Only the year is used. A bare year such as "1990" is read directly; other text is
            // parsed as a date, which throws FormatException on text that is not a date.
            TimeSlider.minValue = YearFromString(input.text);
        }

        public void UpdateToDate(InputField input) {
            TimeSlider.maxValue =  YearFromString(input.text);
        }

        private int YearFromString(string inputText)
        {
            int year;
            // For example, "1990" returns 1990 directly, while "2001-05-03" fails the integer
            // parse and returns 2001 from the parsed date.
            return int.TryParse(inputText, NumberStyles.Integer, CultureInfo.InvariantCulture, out year)
                ? year
                : DateFromString(inputText).Year;
        }

        private DateTime DateFromString(string inputText)
        {
            return DateTime.Parse(inputText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal);
        }

        private void UpdateSliderButtonText() {
            SliderButtonText.text = _timeline.CurrentYear.ToStringInvariant();
        }

        private void MoveSliderButtonToCurrentYear() {
            // Tweens the handle over 2 seconds without firing onValueChanged on each step.
            DOTween.To(() => TimeSlider.value, v => TimeSlider.SetValueWithoutNotify(v), _timeline.CurrentYear, 2f)
                .SetTarget(TimeSlider);
        }

        private void OnSliderValueChanged(float value) {
            // While SelectYear runs, the tween handler is detached, so any CurrentYearChanged it
            // raises only updates the label and starts no tween against the handle being dragged.
            _timeline.CurrentYearChanged -= MoveSliderButtonToCurrentYear;
            // The cast truncates toward zero, so 1990.7 selects 1990.
            int selectedYear = (int)value;
            _timeline.SelectYear(selectedYear);
            _timeline.CurrentYearChanged += MoveSliderButtonToCurrentYear;
        }

        public override WidgetPrefs GetDefaultPrefs() {
            return new WidgetPrefs(show: false, dockAtBottom: false, new Vector2(0.5f,0.8f)) ;
        }
    }
}
