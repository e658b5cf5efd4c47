/*
 * Binds one text input to the subliminal text of a TextSubliminalsViewModel. Start builds the
 * one-entry binding list and registers with the view model, and OnEnable asks it to push the
 * current text again.
 */
using UnityEngine;

public class TextSubliminalsViewBehaviorFlat : DatabindingViewBehavior
{
	public TextSubliminalsViewModel viewModel;

	[SerializeField]
	private DataBindingStringToTMPInput textSubliminals;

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
		databindings = new System.Collections.Generic.List<DataBindingBase>();

		databindings.Add(textSubliminals);

		InitDataBindings();
	}
}
