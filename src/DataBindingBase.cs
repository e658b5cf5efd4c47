using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One binding of a view: the value the model pushes under its key goes to its one target.
/// </summary>
[Serializable]
public abstract class DataBindingBase
{
	public string key;

	public abstract void Apply(object value);
}

[Serializable]
public class DataBindingStringToTMPInput : DataBindingBase
{
	[SerializeField]
	private TMP_InputField input;

	public override void Apply(object value)
	{
		input.text = (string)value;
	}
}

[Serializable]
public class DataBindingFloatToTMPInput : DataBindingBase
{
	[SerializeField]
	private TMP_InputField input;

	public override void Apply(object value)
	{
		input.text = Convert.ToString(value, CultureInfo.CurrentCulture);
	}
}

[Serializable]
public class DataBindingSpriteToImage : DataBindingBase
{
	[SerializeField]
	private Image image;

	public override void Apply(object value)
	{
		image.sprite = (Sprite)value;
	}
}

[Serializable]
public class DataBindingBoolToButtonInteractable : DataBindingBase
{
	[SerializeField]
	private Button button;

	public override void Apply(object value)
	{
		button.interactable = (bool)value;
	}
}

[Serializable]
public class DataBindingBoolToGameObjectActive : DataBindingBase
{
	[SerializeField]
	private GameObject target;

	public override void Apply(object value)
	{
		target.SetActive((bool)value);
	}
}

/// <summary>
/// Colours the input's background, the Image on the input's object: invalidColor when the value is
/// true, normalColor when false.
/// </summary>
[Serializable]
public class DataBindingBoolToTMPInputBackgroundColor : DataBindingBase
{
	[SerializeField]
	private TMP_InputField input;
	[SerializeField]
	private Color invalidColor = new Color(1f, 0.6f, 0.6f, 1f);
	[SerializeField]
	private Color normalColor = new Color(1f, 1f, 1f, 1f);

	public override void Apply(object value)
	{
		input.GetComponent<Image>().color = (bool)value ? invalidColor : normalColor;
	}
}
