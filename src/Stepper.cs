/*
 * Runs a delayed startup sequence from Update. On the eleventh frame it places the filters. Eleven
 * frames later it applies the loaded save and refreshes the editor part list, then stays idle.
 * SetSettings or the constructor must supply the Store first.
 */
using UnityEngine;
using UnityEngine.UI;
using KSP;
using KSP.UI;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine.EventSystems;

namespace SuperFilter
{
    public class Stepper : MonoBehaviour
    {
        private Store _settings;
        public static Stepper instance;

        private int step, stage;

        public Stepper(Store set)
        {
            _settings = set;
            instance = this;
        }

        void Awake()
        {
            instance = this;
            step = stage = 0;
        }

        public void SetSettings(Store set)
        {
            _settings = set;
        }

        public void Update()
        {
            // The count stops once stage 2 is reached, so neither action repeats.
            if (stage < 2)
            {
                step++;
            }

            if (stage == 0 && step > 10)
            {
                 // Step is reset after this, so the second stage waits another 11 frames.
                 _settings._EditorFilters.AutoPutFiltres(2);
                stage = 1;
                step = 0;
            }
            if (stage == 1 && step > 10)
            {
                stage = 2;
                step = 0;
                _settings._PartsStore.ApplyLoadingSave();
                EditorPartList.Instance.Refresh();
                
            }

        }
    }
}
