/*
 * Validates a timed text script, one entry per line in the form start | stay | text, computes its
 * total length and saves it to the current session when it parses. Setting ScriptingInput always
 * reparses. On start and on each session loaded event, the script is read back from the session.
 * While typing, an optional toggle appends the last parsed length and a separator after a line
 * break, so the next entry can start where the previous one ends. Results are exposed as
 * ErrorMessage and LengthInfo.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class TextScriptViewModel : MonoBehaviour
{
	const string textLengthEmpty = "Text is empty, feature is unused.";
	const string textLengthError = "Text cannot be parsed.";

	/// <summary>
	/// Both are reset at each parse; ErrorMessage stays empty unless a line fails.
	/// </summary>
	public string ErrorMessage; 
    public string LengthInfo;

    private string _textScript;
    public string TextScript
    {
        get { return _textScript; }
        set { _textScript = value;}
    }

    private string _scriptingInput;
    public string ScriptingInput
    {
        get { return _scriptingInput; }
        set 
        { 
            _scriptingInput = value;
            ParseTextScript();
        }
    }

    /// <summary>
    /// End time in seconds of the last script that parsed fully; used as the auto-inserted start
    /// time.
    /// </summary>
    double lastLength;

    private bool _autoAddSecondsToggle;
	public bool AutoAddSecondsToggle
	{
		get { return _autoAddSecondsToggle; }
		set { _autoAddSecondsToggle = value;}
	}

    private void Start()
    {
        VelriRio.EventBus.Instance.Register(this);
        UpdateSummary();
    }

    private void OnDestroy()
    {
        VelriRio.EventBus.Instance.Unregister(this);
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionLoadedEvent e)
    {
        UpdateSummary();
    }

    public void OnEvent(VelriRio.CurrentSessionModel.SessionUpdatedEvent e)
    {
        // not needed
    }

    private void UpdateSummary()
    {        
		TextScript = VelriRio.CurrentSessionModel.TextScript;
		// Only ScriptingInput's setter triggers a parse; TextScript just holds the same string.
		ScriptingInput = VelriRio.CurrentSessionModel.TextScript;
    }

    public void OnInputValueChanged()
    {
		string input = ScriptingInput;
        if ( string.IsNullOrEmpty(input) ) {
            return;
        }

		// Parses first so lastLength covers the text up to the new line break before anything is
		// appended.
		ParseTextScript(); 

		// Add "lastLength" timestamp if enabled
		if( AutoAddSecondsToggle && (input.EndsWith("\r\n") || input.EndsWith("\n") || input.EndsWith("\r")) ) {
			input += lastLength.ToString(CultureInfo.InvariantCulture) + " | ";
			ScriptingInput = input;
		}
    }

    public void OnEndEdit()
    {
        ParseTextScript(); 
    }

    public void OnDeselect()
    {
        ParseTextScript(); 
    }
	
    public void ParseTextScript()
    {
        ErrorMessage = "";
        LengthInfo = "";

		string text = ScriptingInput;
		if ( String.IsNullOrEmpty(text) ) {
			LengthInfo = textLengthEmpty;
			return;
		}

        // Handles all three line-break styles; empty lines, including the one after a trailing
        // break, are skipped.
        string[] lines = Regex.Split(text, "\r\n|\r|\n");
        double startTime = 0;
        double stayTime = 0;
        for(int index = 0; index < lines.Length; ++index) {
            var line = lines[index];
            if( String.IsNullOrEmpty(line) ) {
                continue;
            }

            // Exactly three parts are required, so a "|" inside the display text makes the line
            // invalid.
            var csv = line.Split( new[] { '|' });
            if ( csv.Length != 3 ) {
                SetError("Error in Line " + (index+1) + ", invalid format");
                return;
            }

            // End of the previous entry, taken before startTime and stayTime are overwritten by
            // this line; 0 for the first line.
            double lastEndTime = startTime + stayTime;

            // AllowDecimalPoint allows neither a sign nor surrounding spaces. The parts are
            // trimmed first, and a leading minus fails to parse, which rejects negative times.
            bool startParse = double.TryParse(csv[0].Trim(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out startTime);
            bool stayParse = double.TryParse(csv[1].Trim(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out stayTime);
            string displayText = csv[2].TrimStart(); // First delete begin Whitespace or Tabs
            
            if( startParse == false ) {
                SetError("Error in Line " + (index+1) + ", could not parse StartTime");
                return;
            }
            if( stayParse == false ) {
                SetError("Error in Line " + (index+1) + ", could not parse StayTime");
                return;
            }

            // Gaps are allowed but overlaps are not. After "0 | 2 | A", a start of 2 passes and
            // 1.5 fails.
            if ( lastEndTime > startTime )  {
                SetError("Error in Line " + (index+1) + ", Line begins before last line finishes at " + lastEndTime );
                return;
            }

            if ( String.IsNullOrEmpty(displayText) ) {
                SetError("Error in Line " + (index+1) + ", TextToDisplay is empty");
                return;
            }
        }

		// The last non-empty line's end is the total, since no earlier line can end later once
		// overlaps are rejected. A text of only line breaks gives 0.
		double length = (startTime + stayTime);
        // For example, 125.7 gives 2 minutes and 5 seconds, with fractions truncated. A length
        // under one second leaves only the prefix text.
        int minutes = (int)(length / 60);
		int seconds = (int)(length % 60);

		string str = "Length of Script: ";
		if( minutes > 0) {
			if( minutes == 1 ) {
                str += "1 minute";
            } else {
				str += minutes + " minutes";
            }
		}	
		if( seconds > 0) {
            if ( minutes > 0) {
                str += " and ";
            }
			if( seconds == 1 ) {
                str += "1 second";
            } else {
				str += seconds + " seconds";
            }
		}
        LengthInfo = str;

        lastLength = length;

		// Only a fully valid script reaches the session; every error returns earlier and leaves
		// the stored script unchanged.
		VelriRio.CurrentSessionModel.TextScript = ScriptingInput;
    }

    private void SetError(string message)
    {
		LengthInfo = textLengthError;
        ErrorMessage = message; 
    }
}
