/*
 * Edits one of the session's two subliminal settings objects, image or text, and pushes each value
 * plus an invalid flag per value to bound views. Start registers on the event bus and, if a
 * session exists, runs the loaded handler. Every session event re-picks the settings object and
 * refreshes all values. While the user types, an OnChange handler per field only sets that field's
 * invalid flag; an OnEndEdit handler writes the value through its property if valid. Each property
 * setter re-marks all flags and writes the settings back to the session only when all eight values
 * pass.
 */
using UnityEngine;

public class SubliminalSettingsViewModel : DatabindingViewModelBehavior
{
	[SerializeField]
	private bool isForImageSubliminals;

	public const string KEY_STAYTIME_MAX = "KEY_STAYTIME_MAX";
	public const string KEY_STAYTIME_MIN = "KEY_STAYTIME_MIN";
	public const string KEY_SCALING_MAX = "KEY_SCALING_MAX";
	public const string KEY_SCALING_MIN = "KEY_SCALING_MIN";
	public const string KEY_FADETIME_IN = "KEY_FADETIME_IN";
	public const string KEY_FADETIME_OUT = "KEY_FADETIME_OUT";
	public const string KEY_OPACITY = "KEY_OPACITY";
	public const string KEY_INTERVALL = "KEY_INTERVALL";

	/// <summary>
	/// Invalid-flag keys carry bools: true means the field's current text or value breaks its rule.
	/// </summary>
	public const string KEY_STAYTIME_MIN_INVALID = "KEY_STAYTIME_MIN_INVALID";
	public const string KEY_STAYTIME_MAX_INVALID = "KEY_STAYTIME_MAX_INVALID";
	public const string KEY_SCALING_MIN_INVALID = "KEY_SCALING_MIN_INVALID";
	public const string KEY_SCALING_MAX_INVALID = "KEY_SCALING_MAX_INVALID";
	public const string KEY_FADEIN_TIME_INVALID = "KEY_FADEIN_TIME_INVALID";
	public const string KEY_FADEOUT_TIME_INVALID = "KEY_FADEOUT_TIME_INVALID";
    public const string KEY_OPACITY_INVALID = "KEY_OPACITY_INVALID";
    public const string KEY_INTERVAL_INVALID = "KEY_INTERVAL_INVALID";

    /// <summary>
    /// Picked from the current session in Start and on each session event; the property getters
    /// throw while it is null.
    /// </summary>
    private Session.SubliminalSettings currentSubliminalSettings;

    /// <summary>
    /// Each setter follows the same three steps. It writes into the held settings object, pushes
    /// the new value, then runs the save check. The held object is changed even when the check
    /// refuses to write it back to the session model.
    /// </summary>
    public float StayTimeMin
    {
        get
        {
            return currentSubliminalSettings.StayMin;
        }
        set
        {
            currentSubliminalSettings.StayMin = value;
            UpdateValue(KEY_STAYTIME_MIN, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float StayTimeMax
    {
        get
        {
            return currentSubliminalSettings.StayMax;
        }
        set
        {
            currentSubliminalSettings.StayMax = value;
            UpdateValue(KEY_STAYTIME_MAX, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float ScalingMax
    {
        get
        {
            return currentSubliminalSettings.ScaleMax;
        }
        set
        {
            currentSubliminalSettings.ScaleMax = value;
            UpdateValue(KEY_SCALING_MAX, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float ScalingMin
    {
        get
        {
            return currentSubliminalSettings.ScaleMin;
        }
        set
        {
            currentSubliminalSettings.ScaleMin = value;
            UpdateValue(KEY_SCALING_MIN, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float FadeInTime
    {
        get
        {
            return currentSubliminalSettings.FadeInTime;
        }
        set
        {
            currentSubliminalSettings.FadeInTime = value;
            UpdateValue(KEY_FADETIME_IN, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float FadeOutTime
    {
        get
        {
            return currentSubliminalSettings.FadeOutTime;
        }
        set
        {
            currentSubliminalSettings.FadeOutTime = value;
            UpdateValue(KEY_FADETIME_OUT, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float Opacity
    {
        get
        {
            return currentSubliminalSettings.MaxOpacity;
        }
        set
        {
            currentSubliminalSettings.MaxOpacity = value;
            UpdateValue(KEY_OPACITY, value);
            CheckAndSaveSubliminalSettings();
        }
    }
    public float Interval
    {
        get
        {
            return currentSubliminalSettings.Interval;
        }
        set
        {
            currentSubliminalSettings.Interval = value;
            UpdateValue(KEY_INTERVALL, value);
            CheckAndSaveSubliminalSettings();
        }
    }

	private void Start()
	{
        VelriRio.EventBus.Instance.Register(this);
        // Runs the loaded handler directly so a session present at start is shown without waiting
        // for an event.
        if (VelriRio.CurrentSessionModel.hasSession()) {
            OnEvent(new VelriRio.CurrentSessionModel.SessionLoadedEvent());
        }
	}

    private void OnDestroy()
    {
        VelriRio.EventBus.Instance.Unregister(this);
    }

    public override void UpdateAllValues ()
	{
        // Without a settings object the panel is hidden by scaling it to zero and nothing is
        // pushed, since every getter would dereference null.
        if( currentSubliminalSettings == null ) {
            transform.localScale = Vector3.zero;
            return;
        }

        transform.localScale = Vector3.one;

        UpdateValue(KEY_STAYTIME_MIN, StayTimeMin);
        UpdateValue(KEY_STAYTIME_MAX, StayTimeMax);
        UpdateValue(KEY_SCALING_MAX, ScalingMax);
        UpdateValue(KEY_SCALING_MIN, ScalingMin);
        UpdateValue(KEY_FADETIME_IN, FadeInTime);
        UpdateValue(KEY_FADETIME_OUT, FadeOutTime);
        UpdateValue(KEY_OPACITY, Opacity);
        UpdateValue(KEY_INTERVALL, Interval);
		
		// Flags are recomputed after the values, so a session loaded with out-of-range values
		// shows them marked at once.
		MarkAllValues();
    }

    /// <summary>
    /// Loaded and updated events are handled the same way: re-pick the settings object from the
    /// session and push everything.
    /// </summary>
    public void OnEvent(VelriRio.CurrentSessionModel.SessionLoadedEvent e)
    {
        if (isForImageSubliminals) {
			currentSubliminalSettings = VelriRio.CurrentSessionModel.ImageSubliminalsSettings;
        }
        else {
			currentSubliminalSettings = VelriRio.CurrentSessionModel.TextSubliminalSettings;
        }
        UpdateAllValues();
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionUpdatedEvent e)
    {
        if (isForImageSubliminals) {
			currentSubliminalSettings = VelriRio.CurrentSessionModel.ImageSubliminalsSettings;
        }
        else {
			currentSubliminalSettings = VelriRio.CurrentSessionModel.TextSubliminalSettings;
        }
        UpdateAllValues();
    }

    #region Input_Events
    public void OnChangeStayTimeMin(string newValue)
    {
		float parsedValue = 0;
		// Short-circuit: text that fails to parse is flagged without the range check.
		// float.TryParse without a format provider follows the current culture's decimal
		// separator. A parsed value is checked against the other bound of its pair; for example, a
		// min of 5 while the max is 3 is flagged.
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidStayTimeMin(parsedValue);
		UpdateValue(KEY_STAYTIME_MIN_INVALID, isInvalidValue); 
    }
	public void OnEndEditStayTimeMin(string newValue)
    {
		float parsedValue = 0;
		// Unparsable or invalid text is dropped silently. The stored value stays as it was and no
		// save check runs.
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidStayTimeMin(parsedValue)) {
			return;
		}
		StayTimeMin = parsedValue;
    }

    public void OnChangeStayTimeMax(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidStayTimeMax(parsedValue);
		UpdateValue(KEY_STAYTIME_MAX_INVALID, isInvalidValue);
    }
	public void OnEndEditStayTimeMax(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidStayTimeMax(parsedValue)) {
			return;
		}
		StayTimeMax = parsedValue;
    }

    public void OnChangeScalingMin(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidScalingMin(parsedValue);
		UpdateValue(KEY_SCALING_MIN_INVALID, isInvalidValue);
    }
    public void OnEndEditcalingMin(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidScalingMin(parsedValue)) {
			return;
		}
		ScalingMin = parsedValue;
    }

	public void OnChangeScalingMax(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidScalingMax(parsedValue);
		UpdateValue(KEY_SCALING_MAX_INVALID, isInvalidValue);
    }
    public void OnEndEditcalingMax(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidScalingMax(parsedValue)) {
			return;
		}
		ScalingMax = parsedValue;
    }

	public void OnChangeFadeInTime(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidFadeInTime(parsedValue);
		UpdateValue(KEY_FADEIN_TIME_INVALID, isInvalidValue);
    }
	public void OnEndEditFadeInTime(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidFadeInTime(parsedValue)) {
			return;
		}
		FadeInTime = parsedValue;
    }

	public void OnChangeFadeOutTime(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidFadeOutTime(parsedValue);
		UpdateValue(KEY_FADEOUT_TIME_INVALID, isInvalidValue);
    }
	public void OnEndEditFadeOutTime(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidFadeOutTime(parsedValue)) {
			return;
		}
		FadeOutTime = parsedValue;
    }

	public void OnChangeOpacity(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidOpacity(parsedValue);
		UpdateValue(KEY_OPACITY_INVALID, isInvalidValue);
    }
	public void OnEndEditOpacity(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidOpacity(parsedValue)) {
			return;
		}
		Opacity = parsedValue;
    }

	public void OnChangeInterval(string newValue)
    {
		float parsedValue = 0;
		bool isInvalidValue = !float.TryParse(newValue, out parsedValue) || IsInvalidInterval(parsedValue);
		UpdateValue(KEY_INTERVAL_INVALID, isInvalidValue);
    }
	public void OnEndEditInterval(string newValue)
    {
		float parsedValue = 0;
		if (!float.TryParse(newValue, out parsedValue) || IsInvalidInterval(parsedValue)) {
			return;
		}
		Interval = parsedValue;
    }
    #endregion

    #region SessionSaving

    private void CheckAndSaveSubliminalSettings()
    {
		// Flags are refreshed first so every broken field is shown even when saving is skipped.
		MarkAllValues();

		// A single failing value, such as a min above its max, blocks the write-back of all eight
		// values until it is consistent again.
		if (IsInvalidStayTimeMin(StayTimeMin) ||
			IsInvalidStayTimeMax(StayTimeMax) ||
			IsInvalidScalingMin(ScalingMin) ||
			IsInvalidScalingMax(ScalingMax) ||
			IsInvalidFadeInTime(FadeInTime) ||
			IsInvalidFadeOutTime(FadeOutTime) ||
			IsInvalidOpacity(Opacity) ||
			IsInvalidInterval(Interval) ) {
			return;
		}

        // The write-back goes to the same session slot the object was read from.
        if (isForImageSubliminals) {
			VelriRio.CurrentSessionModel.ImageSubliminalsSettings = currentSubliminalSettings;
        } else {
            VelriRio.CurrentSessionModel.TextSubliminalSettings = currentSubliminalSettings;
        }
    }
    #endregion

    private void MarkAllValues()
    {
        UpdateValue(KEY_STAYTIME_MIN_INVALID, IsInvalidStayTimeMin(StayTimeMin));
        UpdateValue(KEY_STAYTIME_MAX_INVALID, IsInvalidStayTimeMax(StayTimeMax));
        UpdateValue(KEY_SCALING_MIN_INVALID, IsInvalidScalingMin(ScalingMin));
        UpdateValue(KEY_SCALING_MAX_INVALID, IsInvalidScalingMax(ScalingMax));
        UpdateValue(KEY_FADEIN_TIME_INVALID, IsInvalidFadeInTime(FadeInTime));
        UpdateValue(KEY_FADEOUT_TIME_INVALID, IsInvalidFadeOutTime(FadeOutTime));
        UpdateValue(KEY_OPACITY_INVALID, IsInvalidOpacity(Opacity));
		UpdateValue(KEY_INTERVAL_INVALID, IsInvalidInterval(Interval));
    }

    /// <summary>
    /// The min must be positive and not above the current max. Equal bounds pass: min 2 with max 2
    /// is valid, 0 is not.
    /// </summary>
    private bool IsInvalidStayTimeMin(float parsedValue)
    {
		return  (parsedValue <= 0 || 
				parsedValue > StayTimeMax);
    }
    /// <summary>
    /// Mirrors the min rule: positive and not below the current min.
    /// </summary>
    private bool IsInvalidStayTimeMax(float parsedValue)
    {
		return  (parsedValue <= 0 || 
				parsedValue < StayTimeMin);
    }
    private bool IsInvalidScalingMin(float parsedValue)
    {
		return  (parsedValue <= 0 || 
				parsedValue > ScalingMax);
    }
    private bool IsInvalidScalingMax(float parsedValue)
    {
		return (parsedValue <= 0 || 
				parsedValue < ScalingMin);
    }
    /// <summary>
    /// Zero is allowed here, unlike for the stay and scale bounds.
    /// </summary>
    private bool IsInvalidFadeInTime(float parsedValue)
    {
		return parsedValue < 0;
    }
    private bool IsInvalidFadeOutTime(float parsedValue)
    {
		return parsedValue < 0;
    }
    /// <summary>
    /// Opacity is a fraction from 0 to 1 inclusive: 0.5 passes, 1.2 is flagged.
    /// </summary>
    private bool IsInvalidOpacity(float parsedValue)
    {
		return (parsedValue < 0 || 
				parsedValue > 1);
    }
    /// <summary>
    /// Zero passes; only negatives are flagged.
    /// </summary>
    private bool IsInvalidInterval(float parsedValue)
    {
		return parsedValue < 0;
    }
}
