/*
 * Keeps the filter baskets shown as editor subcategories, each placed by its PanelId, with
 * SelectedBasket indexing the one being edited. Moving a part into a basket first removes it, by
 * name, from every basket. Save writes either every basket or only a reference to an external
 * config file. Load parses baskets into RDBaskets_load, and ApplyLoadingSave later merges them
 * into the live baskets and renumbers the PanelIds. It can also write a pruning list of each
 * loaded part's config, model and texture files, flagged by whether the part is in the selected
 * basket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KSP.UI.Screens;
using UnityEngine;

namespace SuperFilter
{
	public class PartsStore
	{
		/// <summary>
		/// The enum value is the index step: Up moves the basket one place earlier, Down one place
		/// later.
		/// </summary>
		public enum Direction
		{
			Up = -1,
			Down = 1
		}

		/// <summary>
		/// Extensions tried in this order on a texture name; the first existing file wins.
		/// </summary>
		private static string[] TextureExtensions = new string[] { ".dds", ".mbm", ".png", ".tga", ".jpg", ".tif" };

		public int SelectedBasket;

		private Store _settings;

		/// <summary>
		/// A non-empty path makes Save write only this reference instead of the basket contents.
		/// </summary>
		internal string LoadConfigFile = "";

		public List<RDBasket> RDBaskets = new List<RDBasket>();

		/// <summary>
		/// Holds baskets parsed by Load until ApplyLoadingSave matches them to the live baskets.
		/// </summary>
		public List<RDBasket> RDBaskets_load = new List<RDBasket>();

		public PartsStore(Store set)
		{
			_settings = set;
		}

		public void CreateNewBasket(int position)
		{
			RDBasket rDBasket = new RDBasket(_settings);
			rDBasket.PanelId = position;
			RDBaskets.AddUnique(rDBasket);
		}

		private bool TestFile(string path)
		{
			// Paths are taken relative to GameData under the process's current directory.
			FileInfo fileInfo = new FileInfo(Environment.CurrentDirectory + "/GameData/" + path);
			return fileInfo.Exists;
		}

		/// <summary>
		/// Resolves a model or texture reference to an existing file under GameData and returns it;
		/// an unresolved item gets "!==!" appended to its root.
		/// </summary>
		private PruneItem PathAnalisis(PruneItem Item, string altPath)
		{
			switch (Item.type)
			{
			case ".mu":
				// The check ignores case, so "model.MU" or "x.Dae" keeps its name;
				// "Parts/Tank/model" becomes "Parts/Tank/model.mu" before the three lookups.
				if (!Item.root.EndsWith(".mu", true, null) && !Item.root.EndsWith(".dae", true, null))
				{
					Item.root += ".mu";
				}
				if (TestFile(Item.root))
				{
					return Item;
				}
				if (TestFile(altPath + Item.root))
				{
					Item.root = altPath + Item.root;
					return Item;
				}
				if (TestFile(altPath + Item.name + ".mu"))
				{
					Item.root = altPath + Item.name + ".mu";
					return Item;
				}
				break;
			case ".dds":
				// For "Tank/diffuse", tries "Tank/diffuse.dds", then ".mbm", and so on, keeping
				// the first file that exists.
				foreach (string extension in TextureExtensions)
				{
					if (TestFile(Item.root + extension))
					{
						Item.root += extension;
						return Item;
					}
				}
				break;
			}
			// Reached for any other type and for any reference no lookup found.
			Item.root += "!==!";
			return Item;
		}

		public void MakePruneFile(bool FullLog, string path)
		{
			Bank bank = new Bank();
			bank.FullLog = FullLog;
			bank.path = path;
			string gameDataPath = Environment.CurrentDirectory + "/GameData/";
			foreach (AvailablePart loadedPart in PartLoader.LoadedPartsList)
			{
				bool isCandidat = RDBaskets[SelectedBasket].RDParts.Exists((AvailablePart f) => f.name == loadedPart.name);
				// Any exception skips the rest of that part silently; entries already added for it
				// stay in the bank.
				try
				{
					if (loadedPart.partUrlConfig == null)
					{
						continue;
					}
					PruneItem pruneItem = new PruneItem(".cfg", loadedPart.partUrlConfig.parent.fullPath, loadedPart.name);
					// The config's full path starts with the GameData path, so this leaves a
					// GameData-relative path.
					pruneItem.root = pruneItem.root.Substring(gameDataPath.Length);
					// Folder two levels above the part's config, used as a second base for model
					// and texture names.
					string altPath = loadedPart.partUrlConfig.parent.parent.path.Substring(gameDataPath.Length) + "/";
					if (!TestFile(pruneItem.root))
					{
						// A missing config is marked and its alternate base dropped, so later
						// lookups only try the bare names.
						pruneItem.root += "!==!";
						altPath = "";
					}
					bank.Add(pruneItem, isCandidat);
					// mesh values take priority; MODEL nodes are read only when the config has no
					// mesh value.
					if (loadedPart.partConfig.values.Contains("mesh"))
					{
						foreach (string mesh in loadedPart.partConfig.values.GetValues("mesh"))
						{
							bank.Add(PathAnalisis(new PruneItem(".mu", mesh, loadedPart.name), altPath), isCandidat);
						}
					}
					else if (loadedPart.partConfig.nodes.Contains("MODEL"))
					{
						foreach (ConfigNode configNode in loadedPart.partConfig.nodes.GetNodes("MODEL"))
						{
							if (configNode.values.Contains("model"))
							{
								foreach (string model in configNode.values.GetValues("model"))
								{
									bank.Add(PathAnalisis(new PruneItem(".mu", model, loadedPart.name), altPath), isCandidat);
								}
							}
						}
					}
					// A temporary copy of the icon prefab supplies the renderers whose textures
					// are listed; it is destroyed afterwards.
					GameObject gameObject = UnityEngine.Object.Instantiate(loadedPart.iconPrefab);
					foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
					{
						foreach (Material material in renderer.materials)
						{
							bank.Add(PathAnalisis(new PruneItem(".dds", material.mainTexture.name, loadedPart.name), altPath), isCandidat);
						}
					}
					UnityEngine.Object.Destroy(gameObject);
				}
				catch
				{
				}
			}
			// The file is written once, after every loaded part has been visited.
			bank.MakePrunerFile();
		}

		public bool PanelFilterReturn(int PanelId, AvailablePart avPart)
		{
			// Returns false when no basket holds this PanelId.
			RDBasket rDBasket = RDBaskets.Find((RDBasket f) => f.PanelId == PanelId);
			if (rDBasket == null)
			{
				return false;
			}
			return rDBasket.BasketFilterFunction(avPart);
		}

		/// <summary>
		/// Reports whether any basket holds the part and strips it from every later basket: if
		/// baskets 0 and 2 hold it, 0 keeps it, 2 loses it, and the result is true.
		/// </summary>
		public bool MovedPartTest(AvailablePart avPart)
		{
			bool result = false;
			foreach (RDBasket rDBasket in RDBaskets)
			{
				if (rDBasket.RDParts.Exists((AvailablePart f) => f.name == avPart.name))
				{
					if (result)
					{
						rDBasket.RDParts.RemoveAll((AvailablePart f) => f.name == avPart.name);
					}
					else
					{
						result = true;
					}
				}
			}
			return result;
		}

		public void MovedPartRemove(AvailablePart avPart)
		{
			RDBaskets.ForEach(delegate(RDBasket g)
			{
				g.RDParts.RemoveAll((AvailablePart f) => f.name == avPart.name);
			});
		}

		public bool MovePart2SelectedBasket(AvailablePart avPart)
		{
			// Hidden work window means no move; the caller gets false.
			if (!_settings._WorkWindow.ShowWindow)
			{
				return false;
			}
			bool inStockFilter = false;
			MovedPartRemove(avPart);
			// A KSP-type basket does not list parts its stock filter already accepts.
			if (RDBaskets[SelectedBasket].filterType == RDBasket.FilterType.KSP)
			{
				inStockFilter = RDBaskets[SelectedBasket].TrueFilter(avPart);
			}
			if (!inStockFilter)
			{
				RDBaskets[SelectedBasket].RDParts.AddUnique(avPart);
			}
			// Redraws the part list so the move shows at once.
			EditorPartList.Instance.Refresh();
			return true;
		}

		public void BasketChangePosinion(Direction dir)
		{
			// The guards stop moves past either end; SelectedBasket 0 with Down swaps positions 0
			// and 1.
			if (dir == Direction.Up && SelectedBasket == 0)
			{
				return;
			}
			if (dir == Direction.Down && SelectedBasket == RDBaskets.Count - 1)
			{
				return;
			}
			SwapBaskets(SelectedBasket, SelectedBasket + (int)dir);
		}

		/// <summary>
		/// Swaps only the PanelIds; list order and SelectedBasket stay the same, and both panels
		/// are redrawn.
		/// </summary>
		public void SwapBaskets(int indexA, int indexB)
		{
			int panelId = RDBaskets[indexA].PanelId;
			RDBaskets[indexA].PanelId = RDBaskets[indexB].PanelId;
			RDBaskets[indexB].PanelId = panelId;
			_settings._EditorFilters.Refresh(RDBaskets[indexB].PanelId);
			_settings._EditorFilters.Refresh(RDBaskets[indexA].PanelId);
		}

		public void DeleteBasket(int index)
		{
			// Only MOD baskets are deleted; for other types the call does nothing.
			if (RDBaskets[index].filterType == RDBasket.FilterType.MOD)
			{
				// Treats index as a PanelId. With four baskets, deleting index 1 shifts PanelIds 2
				// and 3 down to 1 and 2, gives the doomed basket PanelId 3, and removes
				// subcategory 3.
				RDBaskets.ForEach(delegate(RDBasket f)
				{
					if (f.PanelId > index)
					{
						f.PanelId--;
					}
				});
				int lastPanelId = RDBaskets.Count - 1;
				RDBaskets[index].PanelId = lastPanelId;
				// The doomed basket is drawn in the last slot, red with a warning name, before its
				// subcategory is removed.
				RDBaskets[index].buttoncolor = Color.red;
				RDBaskets[index].buttonCategoryName = "!to deleting - Dont press me!";
				_settings._EditorFilters.Refresh(RDBaskets[index].PanelId);
				RDBaskets.RemoveAt(index);
				PartCategorizer.Category category = PartCategorizer.Instance.filters.Find((PartCategorizer.Category f) => f.button.categoryName == "Filter by Function");
				category.subcategories.RemoveAt(lastPanelId);
				RDBaskets.ForEach(delegate(RDBasket f)
				{
					_settings._EditorFilters.Refresh(f.PanelId);
				});
			}
		}

		public void Load(ConfigNode _node)
		{
			ConfigNode configNode = new ConfigNode();
			// A saved file reference replaces the node's own contents as the source of baskets.
			if (_node.HasValue("LoadConfigFile"))
			{
				string value = _node.GetValue("LoadConfigFile");
				configNode = ConfigNode.Load(value);
			}
			else
			{
				_node.CopyTo(configNode);
			}
			// Cleared on every load, so the next Save writes basket contents unless a new path is
			// set.
			LoadConfigFile = "";
			ConfigNode[] nodes = configNode.GetNodes("Basket");
			foreach (ConfigNode node in nodes)
			{
				RDBasket rDBasket = new RDBasket(_settings);
				rDBasket.Load(node);
				RDBaskets_load.Add(rDBasket);
			}
		}

		public ConfigNode Save()
		{
			ConfigNode configNode = new ConfigNode();
			if (LoadConfigFile.Length > 0)
			{
				configNode.AddValue("LoadConfigFile", LoadConfigFile);
			}
			else
			{
				RDBaskets.ForEach(delegate(RDBasket f)
				{
					configNode.AddNode("Basket", f.Save());
				});
			}
			return configNode;
		}

		public void ApplyLoadingSave()
		{
			// KSP baskets matched by ID take the saved position as marker, plus name, icon, colour
			// and parts; part names not currently loaded are skipped.
			foreach (RDBasket basket in RDBaskets)
			{
				if (RDBaskets_load.Exists((RDBasket f) => f.filterType == RDBasket.FilterType.KSP && f.ID == basket.ID))
				{
					RDBasket loaded = RDBaskets_load.Find((RDBasket f) => f.filterType == RDBasket.FilterType.KSP && f.ID == basket.ID);
					basket.marker = loaded.PanelId;
					basket.buttonCategoryName = loaded.buttonCategoryName;
					basket.buttonIcon = loaded.buttonIcon;
					basket.buttoncolor = loaded.buttoncolor;
					foreach (string p in loaded.RDParts_prox)
					{
						if (PartLoader.LoadedPartsList.Exists((AvailablePart f) => f.name == p))
						{
							basket.RDParts.AddUnique(PartLoader.LoadedPartsList.Find((AvailablePart f) => f.name == p));
						}
					}
				}
				else
				{
					// Unmatched baskets sort after saved ones: PanelId 2 gives marker 1002.
					basket.marker = basket.PanelId + 1000;
				}
			}
			foreach (RDBasket loaded in RDBaskets_load)
			{
				if (loaded.filterType != RDBasket.FilterType.MOD)
				{
					continue;
				}
				// Each saved MOD basket is recreated through the editor filters and gets its saved
				// position as marker.
				RDBasket basket = _settings._EditorFilters.AddAddonFilter(loaded.buttonCategoryName, loaded.buttonIcon, loaded.buttoncolor);
				basket.marker = loaded.PanelId;
				foreach (string n in loaded.RDParts_prox)
				{
					if (PartLoader.LoadedPartsList.Exists((AvailablePart f) => f.name == n))
					{
						basket.RDParts.AddUnique(PartLoader.LoadedPartsList.Find((AvailablePart f) => f.name == n));
					}
				}
			}
			// After sorting by marker, PanelIds are reassigned 0, 1, 2… in list order and each
			// panel redrawn.
			RDBaskets.Sort((RDBasket a, RDBasket b) => a.marker.CompareTo(b.marker));
			int index = 0;
			RDBaskets.ForEach(delegate(RDBasket f)
			{
				f.PanelId = index;
				_settings._EditorFilters.Refresh(index);
				index++;
			});
		}

		public void ExportCFG(string path)
		{
			// A time-stamped name keeps each export separate; the output is exactly what Save
			// returns.
			string file = Extensions.GetStringTime() + ".SuperFilter.cfg.configure";
			Save().Save(path + "/" + file);
		}
	}
}
