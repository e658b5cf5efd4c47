/*
 * Checks a timed text script typed into an input field, where each line reads "start | stay |
 * text" in seconds. It shows either the total script length or the first error in two labels.
 * Value changes, end of editing, deselection and SetText all run ParseTextScript, which resets
 * both labels, checks the lines in order and, on success, stores the end of the last line in
 * lastLength. OnInputValueChanged then uses lastLength to pre-fill the start time of a new line
 * when the auto-add toggle is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class TextScriptHandler : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField ScriptingInput = default;
        [SerializeField]
        private TextMeshProUGUI LengthInfo = default;
        [SerializeField]
        private TextMeshProUGUI ErrorMessage = default;
        [SerializeField]
        private Toggle AutoAddSecondsToggle = default;

        /// <summary>
        /// Public fields, so Unity serializes them and the inspector can replace these default
        /// label texts.
        /// </summary>
        public string textLengthEmpty = "Text is empty, feature is unused.";
        public string textLengthError = "Text cannot be parsed.";


        /// <summary>
        /// One script line in seconds; the constructor narrows the parsed doubles to float.
        /// </summary>
        private class ScriptLineAlt
        {
            public float StartTime = 1f;
            public float StayTime = 1f;
            public string LineText = "";

            public ScriptLineAlt(double startTime, double stayTime, string text)
            {
                StartTime = (float)startTime;
                StayTime = (float)stayTime;
                LineText = text;
            }
        }



        /// <summary>
        /// End time (start plus stay) of the last line from the most recent successful parse;
        /// failed or empty parses leave the old value.
        /// </summary>
        double lastLength = 0;
        bool gotoLastCaretPosition = false;
        int unchangedCaretPosition = 0;

        public void OnInputValueChanged()
        {
            string scriptText = ScriptingInput.text;
            if (String.IsNullOrEmpty(scriptText))
            {
                return;
            }


            ParseTextScript();

            // Pre-fills the next line with the previous end time: if the last parse ended at 12.5,
            // pressing Enter leaves the text ending in "12.5 | ", ready for the stay time.
            if (AutoAddSecondsToggle.isOn)
            {
                if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                {
                    // After the append the text ends with " | ", so this check no longer matches
                    // and the start time is added only once per new line.
                    if (scriptText.EndsWith("\r\n") || scriptText.EndsWith("\n") || scriptText.EndsWith("\r"))
                    {
                        scriptText = scriptText + lastLength.ToString(CultureInfo.InvariantCulture) + " | ";
                        ScriptingInput.text = scriptText;
                    }
                }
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
            ErrorMessage.text = "";

            LengthInfo.text = "";
            string scriptText = ScriptingInput.text;
            if (String.IsNullOrEmpty(scriptText))
            {
                LengthInfo.text = textLengthEmpty;
                return;
            }

            // All three newline styles split lines, so pasted text with any line ending parses the
            // same.
            var lines = Regex.Split(scriptText, "\r\n|\r|\n");

            var CurrentTextList = new List<ScriptLineAlt>();

            double lastStartTime = 0;
            double lastStayTime = 0;

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                // Blank lines are skipped but still counted by i, so error line numbers match the
                // lines as typed.
                if (String.IsNullOrEmpty(line))
                {
                    continue;
                }

                // Needs exactly start, stay and text; a '|' inside the text adds a field and fails
                // here.
                var components = line.Split('|');
                if (components.Length != 3)
                {
                    SetError("Error in Line " + (i + 1) + ", invalid format");
                    return;
                }


                // Must be computed before the TryParse calls below, because they overwrite
                // lastStartTime and lastStayTime through out.
                var lastLineEnd = lastStartTime + lastStayTime;

                // AllowDecimalPoint accepts only digits with "." under the invariant culture, so
                // signs, exponents and thousands separators fail; surrounding spaces are trimmed
                // first.
                bool pastStartTime = Double.TryParse(components[0].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out lastStartTime);
                bool pastStayTime = Double.TryParse(components[1].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out lastStayTime);
                var text = components[2].TrimStart();

                if (!pastStartTime)
                {
                    SetError("Error in Line " + (i + 1) + ", could not parse StartTime");
                    return;
                }
                if (!pastStayTime)
                {
                    SetError("Error in Line " + (i + 1) + ", could not parse StayTime");
                    return;
                }
                

                // Touching lines pass: "0 | 5 | A" then "5 | 2 | B" is fine, while "4 | 2 | B"
                // fails because 5 > 4.
                if (lastLineEnd > lastStartTime)
                {
                    SetError("Error in Line " + (i + 1) + ", Line begins before last line finishes at " + lastLineEnd);
                    return;
                }

                // Because of TrimStart, text made only of spaces counts as empty.
                if (string.IsNullOrEmpty(text))
                {
                    SetError("Error in Line " + (i + 1) + ", TextToDisplay is empty");
                    return;
                }
            }

            // Lines are ordered and do not overlap, so the last line's end is the script length;
            // text with only blank lines gives 0.
            double length = lastStartTime + lastStayTime;

            // Both parts truncate: 125.7 seconds gives 2 minutes and 5 seconds; under one second
            // nothing follows the prefix.
            var min = (int)(length / 60f);
            var sec = (int)(length % 60);
            var lengthText = "Length of Script: ";

            if (min > 0)
            {
                if (min == 1)
                {
                    lengthText += "1 minute";
                }
                else
                {
                    lengthText += min + " minutes";
                }
            }
            if (sec > 0)
            {
                if (min > 0)
                {
                    lengthText += " and ";
                }

                if (sec == 1)
                {
                    lengthText += "1 second";
                }
                else
                {
                    lengthText += sec + " seconds";
                }
            }

            LengthInfo.text = lengthText;
            lastLength = length;
           
        }

        /// <summary>
        /// Only the first error is shown, because every caller returns right after this.
        /// </summary>
        private void SetError(string message)
        {
            LengthInfo.text = textLengthError;
            ErrorMessage.text = message;
        }

        /// <summary>
        /// Null becomes "", which parses as empty and shows textLengthEmpty.
        /// </summary>
        public void SetText(string text)
        {
            if (text == null)
            {
                text = "";
            }

            ScriptingInput.text = text;
            ParseTextScript();
        }

        public string GetText()
        {
            return ScriptingInput.text;
        }
    }
}
