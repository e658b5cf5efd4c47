/*
 * Holds the session's subliminal text for one bound input field. It registers on the event bus in
 * Start. It reloads on enable and on each session loaded event, using an empty string when the
 * session has no text subliminals. Finishing an edit stores the text in the session.
 */
using UnityEngine;

public class TextSubliminalsViewModel : DatabindingViewModelBehavior
{
    public const string KEY_TEXTSUBLIMINALS = "TextSubliminals";

	private string _textSubliminals;
	public string TextSubliminals
	{
		get
		{
			return _textSubliminals;
		}
		set
		{
			_textSubliminals = value;
			UpdateValue(KEY_TEXTSUBLIMINALS, value);
		}
	}

	private void Start()
	{
        VelriRio.EventBus.Instance.Register(this);
	}

	private void OnEnable()
	{
		ReloadFromSession ();
	}

    private void OnDestroy()
    {
        VelriRio.EventBus.Instance.Unregister(this);
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionLoadedEvent e)
    {
        ReloadFromSession();
    }

    private void ReloadFromSession()
    {
		if (VelriRio.CurrentSessionModel.TextSubliminals != null) {
			TextSubliminals = VelriRio.CurrentSessionModel.TextSubliminals.Subliminals;
        }
        else {
			TextSubliminals = "";
		}
		UpdateAllValues ();
	}

    public void OnEndEditTextSubliminals(string newValue)
    {
        TextSubliminals = newValue;

        if (VelriRio.CurrentSessionModel.TextSubliminals == null) {
			// On first use the session gets both a new text object and a new settings object, so
			// the settings panel has something to show.
			VelriRio.CurrentSessionModel.TextSubliminals = new Session.TextSubliminals();
			VelriRio.CurrentSessionModel.TextSubliminalSettings = new Session.SubliminalSettings();
        }

        VelriRio.CurrentSessionModel.TextSubliminals.Subliminals = TextSubliminals;
    }
	
	public override void UpdateAllValues ()
	{
		UpdateValue(KEY_TEXTSUBLIMINALS, TextSubliminals);
	}
}
