namespace Obdenix.Runtime.Controls
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using Obdenix.ExtensionKit;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Multi-value converter that turns a data-source name (the converter parameter) into an item
	/// collection for a list control. Results of parameterised queries are cached per query key, so
	/// every converter instance shares one cache.
	/// </summary>
	public class GetQueryListElementItemsUsingParametersConverter : IMultiValueConverter, IQueryListElementParametersItemsCacheManager
	{
		// Key = QueryElement cache key, Value = Last result of QueryListElement.GetOnlyItemsAsync
		private static readonly ConcurrentDictionary<string, CacheEntry> _itemsCache = new ConcurrentDictionary<string, CacheEntry>();

		public static void ClearCache()
		{
			_itemsCache.Clear();
		}

		/// <summary>
		/// Always returns a collection at once. Query results are filled in later on the captured
		/// synchronization context, so the collection returned here may be empty at first and
		/// change afterwards.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var data = RuntimePage.Current.ViewerEngine?.Obdenix?.Data;

			var parameterString = parameter as string;
			// No engine data or no source name means there is nothing to resolve, so an empty
			// collection is returned rather than null.
			if (data == null || parameterString.IsNullOrWhiteSpace())
			{
				return new ObjectElementCollection();
			}

			var parameterData = data[parameterString];
			if (parameterData == null || !(parameterData is ListElement))
			{
				return new ObjectElementCollection();
			}

			// Do not fill collection with items if the element is disabled
			var parameterDataReloadable = parameterData as ReloadableListElement;
			if (parameterDataReloadable != null && !parameterDataReloadable.IsEnabled)
			{
				return new ObjectElementCollection();
			}

			var parameterDataList = parameterData as ListElement;

			// A plain list that does not reload keeps its own items, so its live collection is
			// handed out as it is.
			if (parameterDataList != null && !(parameterData is ReloadableListElement))
			{
				return parameterDataList.Items;
			}

			var items = new ObjectElementCollection();

			// Reloadable lists that are not queries, and queries without parameter definitions,
			// fall back to waiting for the initial load.
			if (!(parameterData is QueryListElement) || parameterData is QueryListElement queryListTest && (queryListTest.ParameterDefinitions == null || queryListTest.ParameterDefinitions.Count == 0))
			{
				// There are no properties defined => no values for making a new query,
				// so we wait until the initial load finished and use the items from there

				var reloadableListElementTest = parameterData as ReloadableListElement;

				Task.Run(async () =>
				{
					// Waits for the initial load up to 30000 ms, that is 30 seconds.
					return await reloadableListElementTest.WaitForInitialLoadAndGetItemsAsync(30000);
				}).ContinueWith((task) =>
				{
					// IsCompleted is also true for faulted or cancelled tasks, so reading Result
					// here rethrows their exception inside the continuation.
					if (task.IsCompleted)
					{
						var reloadedItems = task.Result;
						if (reloadedItems != null)
						{
							// Force UI update when DataCollection changes
							using (items.BeginDisableNotifications())
							{
								foreach (var item in reloadedItems)
								{
									items.Add(item);
								}
							}
						}
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());

				return items;
			}

			var queryElement = parameterData as QueryListElement;
			if (queryElement != null)
			{
				var parameterValues = new Dictionary<string, object>();
				string parameterName = null;
				Control control = null;

				// If index == 0, then values[0] can be the control
				bool expectingName = true;
				int i = 0;
				if (values.Length > 0)
				{
					// When the first value is not a string it is taken as the bound control, and
					// pairing starts at index 1.
					if (!(values[0] is string))
					{
						i = 1;
						control = values[0] as Control;
					}

					// The rest of the values alternate name, value, name, value. For example ["a",
					// 1, "b", 2] gives {a: 1, b: 2}.
					for (; i < values.Length; i++)
					{
						if (expectingName)
						{
							if (values[i] is string val)
							{
								parameterName = val;
							}
							else
							{
								// A non-string where a name is expected makes the loop skip one
								// extra slot, so both the non-string and the next value are passed
								// over and a name is expected again.
								i++;
								continue;
							}
						}
						else
						{
							// Dictionary.Add throws if the same parameter name appears twice.
							parameterValues.Add(parameterName, values[i]);
						}

						expectingName = !expectingName;
					}
				}

				(var key, var cacheEntry) = GetCacheData(queryElement, parameterValues);

				// If there are results of an old query, use them until the new query returns a result
				items = cacheEntry?.Items ?? new ObjectElementCollection();

				Task.Run(() =>
				{
					return queryElement.GetOnlyItemsAsync(parameterValues, true, key);
				}).ContinueWith((task) =>
				{
					// Need to change items in UI thread because it is bound to the UI

					if (task.IsCompleted)
					{
						var resultItems = task.Result;
						if (resultItems != null)
						{
							// The hash lets an unchanged result be detected without comparing
							// every item.
							var itemsHash = resultItems.CalculateItemsHash();

							// Unchanged results leave the shown collection as it is, and only
							// record the control so that Reload can reach it later.
							if (cacheEntry != null && cacheEntry.Items != null && cacheEntry.ItemsHash == itemsHash)
							{
								// Items have not changed and as a result the ItemsControl will update itself.
								AddControlToCacheDataIfNeeded(key, cacheEntry, control);
								return;
							}

							// Query returned a result, save result as current result
							SetCacheData(key, resultItems, itemsHash, control);

							// Force UI update when DataCollection changes
							using (items.BeginDisableNotifications())
							{
								// The cached or new collection is the same instance that was
								// handed to the binding, so it is refilled in place.
								items.Clear();
								foreach (var item in resultItems)
								{
									items.Add(item);
								}
							}
						}
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}

			return items;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Re-evaluates the bindings of every control recorded for this query and parameter set. It
		/// succeeds only if a cached result exists and at least one control is recorded. The key is
		/// returned either way when a query is given.
		/// </summary>
		public (bool Success, string Key) Reload(QueryListElement queryElement, Dictionary<string, object> parameterValues)
		{
			if (queryElement != null)
			{
				(var key, var cacheEntry) = GetCacheData(queryElement, parameterValues);
				if (cacheEntry != null && cacheEntry.Items != null)
				{
					var controls = cacheEntry.Controls;
					if (controls != null && controls.Count > 0)
					{
						// Notify every control which is using this QueryListElement that it should reload.
						foreach (var control in controls)
						{
							// Get the MultiBindingExpression that holds the MultiBindings
							MultiBindingExpression expression = null;
							// Only these two control types are looked up, each by the property its
							// multi-binding targets.
							if (control is ObdenixItemsControl)
							{
								expression = BindingOperations.GetMultiBindingExpression(control, ItemsControl.ItemsSourceProperty);
							}
							else if (control is ObdenixTableGrid)
							{
								expression = BindingOperations.GetMultiBindingExpression(control, ObdenixTableGrid.SourceProperty);
							}

							// If the control is using this QueryListElement in a binding, update the target (the control)
							// so the binding gets reevaluated.
							if (expression != null)
							{
								expression.UpdateTarget();
							}
						}

						return (true, key);
					}
				}

				return (false, key);
			}

			return (false, null);
		}

		/// <summary>
		/// Default parameter values are merged in before the key is built, so omitting a parameter
		/// and passing its default map to the same cache entry.
		/// </summary>
		private (string key, CacheEntry cacheEntry) GetCacheData(QueryListElement queryElement, Dictionary<string, object> parameterValues)
		{
			// Have to do this because of default values
			if (queryElement.ParameterDefinitions != null)
			{
				parameterValues = queryElement.ParameterDefinitions.GetFinalValues(parameterValues, false);
			}

			var key = queryElement.CreateKey(parameterValues);

			_itemsCache.TryGetValue(key, out CacheEntry cacheEntry);

			return (key, cacheEntry);
		}

		private void SetCacheData(string key, ObjectElementCollection items, int itemsHash, Control control)
		{
			_itemsCache.AddOrUpdate(key, new CacheEntry(items, itemsHash, control), (currentKey, currentCacheEntry) =>
			{
				AddControlToCacheDataIfNeeded(key, currentCacheEntry, control);
				currentCacheEntry.Items = items;
				currentCacheEntry.ItemsHash = itemsHash;
				return currentCacheEntry;
			});
		}

		private void AddControlToCacheDataIfNeeded(string key, CacheEntry cacheEntry, Control control)
		{
			// Pruning starts only above 5 controls, and only controls with no presentation source
			// are removed, so the list can still grow past 6.
			if (cacheEntry.Controls.Count > 5)
			{
				cacheEntry.Controls.RemoveAll((Control c) =>
				{
					// Only remove if the Control is completely unloaded from the visual tree for now,
					// because it cases problems to remove a control that has not been loaded yet.
					return PresentationSource.FromVisual(c) == null;
				});
			}

			if (!cacheEntry.Controls.Contains(control))
			{
				cacheEntry.Controls.Add(control);
			}
		}

		/// <summary>
		/// Last query result for one key, with its hash and the controls bound to it.
		/// </summary>
		private class CacheEntry
		{
			public CacheEntry(ObjectElementCollection items, int itemsHash, Control control)
			{
				this.Items = items;
				this.ItemsHash = itemsHash;
				this.Controls = new List<Control>(1) { control };
			}

			public ObjectElementCollection Items { get; set; }
			public int ItemsHash { get; set; }
			public List<Control> Controls { get; }
		}

		public static GetQueryListElementItemsUsingParametersConverter Instance = new GetQueryListElementItemsUsingParametersConverter();
	}
}
