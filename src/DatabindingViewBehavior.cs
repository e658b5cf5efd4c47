using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A view whose bindings each take the values of one key from its view model.
/// </summary>
public abstract class DatabindingViewBehavior : MonoBehaviour
{
	protected List<DataBindingBase> databindings;

	private Dictionary<string, List<DataBindingBase>> bindingsByKey = new Dictionary<string, List<DataBindingBase>>();

	protected abstract void PrepareDataBindings();

	/// <summary>
	/// Sorts the filled databindings list by key; a binding listed twice is kept once.
	/// </summary>
	protected void InitDataBindings()
	{
		bindingsByKey = new Dictionary<string, List<DataBindingBase>>();
		foreach (var binding in databindings) {
			if (binding == null || binding.key == null) {
				continue;
			}
			if (!bindingsByKey.TryGetValue(binding.key, out var bindings)) {
				bindings = new List<DataBindingBase>();
				bindingsByKey.Add(binding.key, bindings);
			}
			if (!bindings.Contains(binding)) {
				bindings.Add(binding);
			}
		}
	}

	public void SetValue(string key, object value)
	{
		if (key != null && bindingsByKey.TryGetValue(key, out var bindings)) {
			foreach (var binding in bindings) {
				binding.Apply(value);
			}
		}
	}
}
