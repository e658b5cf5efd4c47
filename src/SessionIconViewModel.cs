/*
 * Mirrors the current session's icon for the icon view and enables the clear button only while an
 * icon is set. It registers on the event bus in Start. It reloads from the session on enable and
 * on each session loaded or updated event, pushing both values under their keys. Clearing writes
 * null to the session and reloads at once. Loading a file is handed straight to the session model.
 */
using UnityEngine;

public class SessionIconViewModel : DatabindingViewModelBehavior
{
	public const string KEY_SESSIONICON = "KEY_SESSIONICON";
	public const string KEY_CLEARBUTTON_INTERACTABLE = "KEY_CLEARBUTTON_INTERACTABLE";

	private Sprite _sessionIcon;
	private bool _clearButtonInteractable;

	public Sprite SessionIcon
	{
		get
		{
			return _sessionIcon;
		}
		set
		{
            _sessionIcon = value;
			UpdateValue(KEY_SESSIONICON, value);
		}
	}	
	public bool ClearButtonInteractable
	{
		get
		{
			return _clearButtonInteractable;
		}
		set
		{
			_clearButtonInteractable = value;
			UpdateValue(KEY_CLEARBUTTON_INTERACTABLE, value);
		}
	}

	private void Start()
	{
        VelriRio.EventBus.Instance.Register(this);
	}

	private void OnEnable()
	{
		ReloadFromSession();
	}

    private void OnDestroy()
    {
        VelriRio.EventBus.Instance.Unregister(this);
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionLoadedEvent e)
    {
        ReloadFromSession();
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionUpdatedEvent e)
    {
        ReloadFromSession();
    }

    private void ReloadFromSession()
    {
		SessionIcon = VelriRio.CurrentSessionModel.SessionIcon;
        // Derived from the icon just read, so after clearing, the button flag becomes false.
        ClearButtonInteractable = (SessionIcon != null);
		UpdateAllValues ();
	}
	
	public override void UpdateAllValues ()
	{
		UpdateValue(KEY_SESSIONICON, SessionIcon);
		UpdateValue(KEY_CLEARBUTTON_INTERACTABLE, ClearButtonInteractable);
    }

    public void OnClearIconClicked()
    {
        VelriRio.CurrentSessionModel.SessionIcon = null;
        // Reloading right after clearing updates the bindings at once instead of waiting for a
        // session event.
        ReloadFromSession();
    }

    public void LoadIconfile(string filePath)
    {
        VelriRio.CurrentSessionModel.LoadIconFile(filePath);
    }
}
