using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A view model that pushes its values by key to every registered view.
/// </summary>
public abstract class DatabindingViewModelBehavior : MonoBehaviour
{
	private readonly List<DatabindingViewBehavior> views = new List<DatabindingViewBehavior>();

	public void register(DatabindingViewBehavior view)
	{
		if (!views.Contains(view)) {
			views.Add(view);
		}
		UpdateAllValues();
	}

	protected void UpdateValue(string key, object value)
	{
		foreach (var view in views.ToArray()) {
			// Destroyed views are skipped.
			if (view != null) {
				view.SetValue(key, value);
			}
		}
	}

	public abstract void UpdateAllValues();
}
