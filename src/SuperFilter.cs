/*
 * ScenarioModule that owns the Store, loads and saves it with the game, and in the editor builds
 * the filters and attaches the stepper and both windows. It also adds a listener to the editor's
 * part-icon prefab, so pressing an icon while the work window is shown moves that part into the
 * selected basket. Otherwise pointer events pass through to the part list's scroll rect. OnDestroy
 * lets each window clean up before destroying it.
 */
using System;
using KSP.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperFilter
{
	public class SuperFilter : ScenarioModule
	{
		public class EditorClickListenerSF : MonoBehaviour, IInitializePotentialDragHandler
		{
			/// <summary>
			/// Static, so the single SetSettings call on the prefab's component reaches every icon
			/// cloned from it.
			/// </summary>
			private static Store _settings;

			private EditorPartIcon partIcon;

			public void SetSettings(Store set)
			{
				_settings = set;
			}

			public virtual void OnInitializePotentialDrag(PointerEventData eventData)
			{
				// With the work window shown, pressing an icon reassigns its part instead of
				// starting a scroll.
				if (_settings._WorkWindow.ShowWindow)
				{
					_settings._PartsStore.MovePart2SelectedBasket(partIcon.partInfo);
				}
				else
				{
					EditorPartList.Instance.partListScrollRect.OnInitializePotentialDrag(eventData);
				}
			}

			/// <summary>
			/// Drag events are always forwarded, so the part list still scrolls while icons are
			/// intercepted.
			/// </summary>
			public virtual void OnBeginDrag(PointerEventData eventData)
			{
				EditorPartList.Instance.partListScrollRect.OnBeginDrag(eventData);
			}

			public virtual void OnDrag(PointerEventData eventData)
			{
				EditorPartList.Instance.partListScrollRect.OnDrag(eventData);
			}

			public virtual void OnEndDrag(PointerEventData eventData)
			{
				EditorPartList.Instance.partListScrollRect.OnEndDrag(eventData);
			}

			public void Start()
			{
				partIcon = GetComponent<EditorPartIcon>();
				print("[SuperFilter] Intercept " + partIcon.partInfo.name);
			}
		}

		public readonly Store _settings;

		public SuperFilter()
		{
			_settings = new Store();
		}

		public override void OnAwake()
		{
			if (HighLogic.LoadedScene == GameScenes.EDITOR)
			{
				_settings._EditorFilters.AutoPutFiltres(1);
				_settings._stepper = gameObject.AddComponent<Stepper>();
				_settings._stepper.SetSettings(_settings);
				_settings._WorkWindow = gameObject.AddComponent<WorkWindow>();
				_settings._WorkWindow.SetSettings(_settings);
				print("[SuperFilter] Begin intercept");
				// The listener is added to the prefab only once per game session, but SetSettings
				// runs on every editor entry to point it at this scenario's Store.
				if (EditorPartList.Instance.partPrefab.gameObject.GetComponent<EditorClickListenerSF>() == null)
				{
					print("[SuperFilter] Intercept create new controller");
					EditorPartList.Instance.partPrefab.gameObject.AddComponent<EditorClickListenerSF>();
				}
				EditorPartList.Instance.partPrefab.gameObject.GetComponent<EditorClickListenerSF>().SetSettings(_settings);
				print("[SuperFilter] End intercept");
				_settings._BasketWindow = gameObject.AddComponent<EditBasketWindow>();
				_settings._BasketWindow.SetSettings(_settings);
			}
		}

		private void OnDestroy()
		{
			if (_settings._WorkWindow != null)
			{
				_settings._WorkWindow.PreDestroy();
				UnityEngine.Object.Destroy(_settings._WorkWindow);
			}
			if (_settings._BasketWindow != null)
			{
				_settings._BasketWindow.PreDestroy();
				UnityEngine.Object.Destroy(_settings._BasketWindow);
			}
		}

		public override void OnLoad(ConfigNode gameNode)
		{
			base.OnLoad(gameNode);
			_settings.Load(gameNode);
			// The work window, created in OnAwake, is handed the settings again after they have
			// been read.
			if (_settings._WorkWindow != null)
			{
				_settings._WorkWindow.SetSettings(_settings);
			}
		}

		public override void OnSave(ConfigNode gameNode)
		{
			base.OnSave(gameNode);
			_settings.Save(gameNode);
		}
	}
}
