/*
 * Shared state for the add-on, holding the parts store, editor filters, helper and windows, and
 * persisting itself under a fixed child of the scenario's config node through SaveLoad.
 */
using KSP.UI.Screens;
using UnityEngine;

namespace SuperFilter
{
	public class Store
	{
		private const string ModName = "SuperFilter";

		private const string NodeName = "SaveGameSpecificSettings";

		[Save_DefV(true, false, null)]
		public PartsStore _PartsStore;

		public AutoSubsterer _EditorFilters;

		public WorkWindow _WorkWindow;

		public EditBasketWindow _BasketWindow;

		public Stepper _stepper;

		public Store()
		{
			_PartsStore = new PartsStore(this);
			_EditorFilters = new AutoSubsterer(this);
		}

		public void Load(ConfigNode node)
		{
			// A save without a settings node gets one written from the current state instead of
			// being read.
			if (!node.HasNode(NodeName))
			{
				Save(node);
				return;
			}
			new SaveLoad("[SuperFilter mod]", this).GetValuesFromSave(node.GetNode(NodeName));
		}

		public void Save(ConfigNode node)
		{
			MonoBehaviour.print("[SuperFilter] Begin save");
			// Reuses an existing settings node, so saving does not add a second one under the
			// parent.
			ConfigNode configNode = node.HasNode(NodeName) ? node.GetNode(NodeName) : node.AddNode(NodeName);
			new SaveLoad("[SuperFilter mod]", this).PutValuesToSave(configNode);
			MonoBehaviour.print("[SuperFilter] End save");
		}
	}
}
