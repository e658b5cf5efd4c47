/*
 * Binds eight numeric input fields to a SubliminalSettingsViewModel: stay time, scale and fade
 * bounds, opacity and interval. Each field also gets a background-colour binding that shows
 * whether its value is invalid. Start collects all bindings into the list and registers the view
 * with the view model. OnEnable makes the view model push all current values again.
 */
using UnityEngine;

public class SubliminalSettingsViewFlat : DatabindingViewBehavior
{
	public SubliminalSettingsViewModel viewModel;

	[SerializeField]
	private DataBindingFloatToTMPInput StayTimeMin;
	[SerializeField]
	private DataBindingFloatToTMPInput StayTimeMax;
	[SerializeField]
	private DataBindingFloatToTMPInput ScaleMin;
	[SerializeField]
	private DataBindingFloatToTMPInput ScaleMax;
	[SerializeField]
	private DataBindingFloatToTMPInput FadeTimeIn;
	[SerializeField]
	private DataBindingFloatToTMPInput FadeTimeOut;
	[SerializeField]
	private DataBindingFloatToTMPInput Opacity;
	[SerializeField]
	private DataBindingFloatToTMPInput Interval;

	/// <summary>
	/// These bindings take bools from the view model's invalid-flag keys, which change while the
	/// user types and after each save check.
	/// </summary>
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidStayTimeMin;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidStayTimeMax;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidScaleMin;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidScaleMax;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidFadeTimeIn;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidFadeTimeOut;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidOpacity;
	[SerializeField]
	private DataBindingBoolToTMPInputBackgroundColor InvalidInterval;

	void Start()
	{
		PrepareDataBindings();
		viewModel.register(this);
	}

	private void OnEnable()
	{
		viewModel.UpdateAllValues();
	}
	protected override void PrepareDataBindings()
	{
		// A new list replaces any earlier one, so a repeated call does not stack entries from
		// before.
		databindings = new System.Collections.Generic.List<DataBindingBase>();

		databindings.Add(StayTimeMin);
		databindings.Add(StayTimeMax);
		databindings.Add(ScaleMin);
		databindings.Add(ScaleMax);
		databindings.Add(FadeTimeIn);
		databindings.Add(FadeTimeOut);
		databindings.Add(Opacity);
		databindings.Add(Interval);

		databindings.Add(InvalidStayTimeMin);
		databindings.Add(InvalidStayTimeMin);
		databindings.Add(InvalidStayTimeMax);
		databindings.Add(InvalidScaleMin);
		databindings.Add(InvalidScaleMax);
		databindings.Add(InvalidFadeTimeIn);
		databindings.Add(InvalidFadeTimeOut);
		databindings.Add(InvalidOpacity);
		databindings.Add(InvalidInterval);

		// Called only once the list is complete.
		InitDataBindings();
	}
}
