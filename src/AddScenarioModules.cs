using KSP.UI.Screens;
using UnityEngine;

namespace SuperFilter
{
	[KSPAddon(KSPAddon.Startup.SpaceCentre, false)]
	public class AddScenarioModules : MonoBehaviour
	{
		private void Start()
		{
			Game currentGame = HighLogic.CurrentGame;
			ProtoScenarioModule protoScenarioModule = currentGame.scenarios.Find((ProtoScenarioModule s) => s.moduleName == typeof(SuperFilter).Name);
			if (protoScenarioModule == null)
			{
				protoScenarioModule = currentGame.AddProtoScenarioModule(typeof(SuperFilter), GameScenes.EDITOR);
			}
		}
	}
}
