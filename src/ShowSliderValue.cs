/*
 * Shows a 0–1 slider value as a whole percentage on this object's Text, so 0.456 becomes "46%".
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ShowSliderValue : MonoBehaviour
{
	public void UpdateLabel(float value)
	{
		Text component = GetComponent<Text>();

		if (component != null)
		{
			component.text = Mathf.RoundToInt(value * 100f) + "%";
		}
	}
}
