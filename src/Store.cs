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
			if (!node.HasNode("SaveGameSpecificSettings"))
			{
				Save(node);
				return;
			}
			SaveLoad saveLoad = new SaveLoad("[SuperFilter mod]", this);
			saveLoad.GetValuesFromSave(node.GetNode("SaveGameSpecificSettings"));
		}

		public void Save(ConfigNode node)
		{
			MonoBehaviour.print("[SuperFilter] Begin save");
			ConfigNode configNode;
			configNode = ((!node.HasNode("SaveGameSpecificSettings")) ? node.AddNode("SaveGameSpecificSettings") : node.GetNode("SaveGameSpecificSettings"));
			SaveLoad saveLoad = new SaveLoad("[SuperFilter mod]", this);
			saveLoad.PutValuesToSave(configNode);
			MonoBehaviour.print("[SuperFilter] End save");
		}
	}
}
