/*
 * Shows a session summary in four text fields: name, description, length, and a looping flag as
 * Yes or No. It does this as the ISummaryView that a SummaryViewModel fills. Start creates the
 * view model and hands it this view; OnDestroy shuts it down and drops the reference.
 */
using VelriRio;
using UnityEngine;
using UnityEngine.UI;

public class SummaryViewFlat : MonoBehaviour, ISummaryView
{
    [SerializeField]
    private Text textName;
    [SerializeField]
    private Text textDescription;
    [SerializeField]
    private Text textLength;
    [SerializeField]
    private Text textIsLooping;

    private SummaryViewModel summaryViewModel;

    void Start()
    {
        summaryViewModel = new SummaryViewModel();
        summaryViewModel.Init(this);
    }

    void OnDestroy()
    {
        summaryViewModel.Shutdown();
		summaryViewModel = null;
    }

	public void SetTitle(string value)
	{
		textName.text = value;
	}

	public void SetDescription(string value)
	{
		textDescription.text = value;
	}

	public void SetLength(string value)
	{
		textLength.text = value;
	}

	public void SetLooping(bool value)
	{
		textIsLooping.text = value ? "Yes" : "No";
	}
}
