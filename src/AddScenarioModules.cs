/*
 * On reaching the Space Centre, registers the SuperFilter scenario for editor scenes in the
 * current game, unless one of that name already exists.
 */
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
			if (!currentGame.scenarios.Exists((ProtoScenarioModule s) => s.moduleName == typeof(SuperFilter).Name))
			{
				currentGame.AddProtoScenarioModule(typeof(SuperFilter), GameScenes.EDITOR);
			}
		}
	}
}
