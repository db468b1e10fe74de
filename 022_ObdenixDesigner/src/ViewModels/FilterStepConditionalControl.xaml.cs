/*
 * Supports editing a row filter made of a root list of AND-joined conditions plus any number of OR
 * blocks, each with its own AND list. The view model loads a FilterStepConditionalFilterModel into
 * a tree of observable items, changes it through relay commands, writes it back with
 * CreateFilterModel and renders it as a Lua return expression, setting ConditionsValid along the
 * way. DataflowFilter keeps OR blocks only while the root list has items, and
 * FilterStepConditionBlockItem narrows its operator to fit the left value type.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.ViewModels
{
	class FilterStepConditionalControlViewModel : Core.ViewModelBase
	{
		private System.Collections.ObjectModel.ObservableCollection<DataModels.ListElementColumnInfo> _columnsList;
		private bool _areConditionsValid;

		public System.Collections.ObjectModel.ObservableCollection<DataModels.ListElementColumnInfo> Columns
		{
			get => _columnsList;
			set
			{
				_columnsList = value;
				RaisePropertyChanged("Columns");
			}
		}

		public bool ConditionsValid
		{
			get => _areConditionsValid;
			set
			{
				_areConditionsValid = value;
				RaisePropertyChanged("ConditionsValid");
			}
		}

		/// <summary>
		/// Validity is known only after rendering, so this regenerates the script for its effect on
		/// ConditionsValid. With an empty root list the rendering returns early, and the previous
		/// flag is returned.
		/// </summary>
		public bool AreConditionsValid()
		{
			ConvertToLuaScriptString();
			
			return ConditionsValid;
		}

		private DataflowFilter _rootFilter = new DataflowFilter();
		public DataflowFilter RootFilter
		{
			get { return _rootFilter; }
			set
			{
				_rootFilter = value;
				RaisePropertyChanged("RootFilter");
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<Obdenix.Designer.Views.Data.ObdenixHUBDataFilter.DataSourceBinding> DataSourceList { get; } = new System.Collections.ObjectModel.ObservableCollection<Obdenix.Designer.Views.Data.ObdenixHUBDataFilter.DataSourceBinding>();

		public System.Windows.Input.ICommand AddAndConditionCommand { get; }
		public System.Windows.Input.ICommand DeleteBlockItemCommand { get; }
		public System.Windows.Input.ICommand DeleteConditionBlockCommand { get; }
		public System.Windows.Input.ICommand AddOrBlockAndConditionCommand { get; }
		public System.Windows.Input.ICommand AddOrConditionBlockCommand { get; }
		public System.Windows.Input.ICommand AddFormattingCommand { get; }
		public QueryListElementInfo Query { get; set; }
		/// <summary>
		/// The model is loaded before the commands are created; a null model leaves an empty
		/// filter.
		/// </summary>
		public FilterStepConditionalControlViewModel(FilterStepConditionalFilterModel model)
		{
			ParseDataflowFilterStepModel(model);

			AddAndConditionCommand = new Core.RelayCommand(OnAddAndConditionCommandExecuted);
			DeleteBlockItemCommand = new Core.RelayCommand(OnDeleteBlockItemCommandExecuted);
			AddOrBlockAndConditionCommand = new Core.RelayCommand(OnAddOrBlockAndConditionCommandExecuted);
			AddOrConditionBlockCommand = new Core.RelayCommand(OnAddOrConditionBlockCommandExecuted);
			DeleteConditionBlockCommand = new Core.RelayCommand(OnDeleteConditionBlockCommandExecuted);
		}

		/// <summary>
		/// Clearing the root list also empties the OR blocks through DataflowFilter's change
		/// handler.
		/// </summary>
		public void ClearAll()
		{
			RootFilter.AndBlockConditionItems.Clear();
		}

		private void OnAddAndConditionCommandExecuted(object parameter)
		{
			RootFilter.AndBlockConditionItems.Add(new FilterStepConditionBlockItem());
		}

		/// <summary>
		/// The parameter must be a Tuple whose Item1 is the item to remove and whose Item2 is the
		/// list that holds it, which lets one command serve both root and OR lists.
		/// </summary>
		private void OnDeleteBlockItemCommandExecuted(object parameter)
		{
			var p = parameter as Tuple<object, object>;
			(p.Item2 as System.Collections.IList).Remove(p.Item1);
		}

		private void OnAddOrBlockAndConditionCommandExecuted(object parameter)
		{
			var p = parameter as FilterStepOrBlockItem;

			if (p != null)
				p.AndBlockConditionItems.Add(new FilterStepConditionBlockItem());
		}

		/// <summary>
		/// Seeds the new OR block with one empty condition, so GetScriptStringForBlocks has
		/// something to render for it.
		/// </summary>
		private void OnAddOrConditionBlockCommandExecuted(object parameter)
		{
			var blockItem = new FilterStepOrBlockItem();
			blockItem.AndBlockConditionItems.Add(new FilterStepConditionBlockItem());
			RootFilter.OrBlockItems.Add(blockItem);
		}

		/// <summary>
		/// With "andBlock" the root list is deleted and, if OR blocks exist, the first one takes
		/// its place; any other parameter is a Tuple removal, as in
		/// OnDeleteBlockItemCommandExecuted. For example, root [a] with OR blocks [[b], [c]]
		/// becomes root [b] with OR blocks [[c]].
		/// </summary>
		private void OnDeleteConditionBlockCommandExecuted(object parameter)
		{
			if (Convert.ToString(parameter) == "andBlock")
			{
				if (RootFilter.OrBlockItems.Count > 0)
				{
					// The OR blocks are copied first because clearing the root list below makes
					// DataflowFilter clear OrBlockItems as well. The copy is then used to put the
					// remaining blocks back.
					var items = new System.Collections.ObjectModel.ObservableCollection<FilterStepOrBlockItem>();
					foreach (var item in RootFilter.OrBlockItems)
					{
						items.Add(item);
					}

					var firstItem = items.First();
					items.Remove(firstItem);

					RootFilter.AndBlockConditionItems.Clear();
					foreach (var blockConditionItem in firstItem.AndBlockConditionItems)
					{
						RootFilter.AndBlockConditionItems.Add(blockConditionItem);
					}

					// OrBlockItems is empty again at this point, so re-adding keeps the former
					// order without the promoted block.
					foreach (var item in items)
					{
						RootFilter.OrBlockItems.Add(item);
					}
				}
				else
				{
					RootFilter.AndBlockConditionItems.Clear();
				}
			}
			else
			{
				var p = parameter as Tuple<object, object>;
				(p.Item2 as System.Collections.IList).Remove(p.Item1);
			}
		}

		/// <summary>
		/// Copies only the raw strings, type and operator of each condition, root list first and
		/// then one FilterStepOrBlockItem per OR block, in model order.
		/// </summary>
		private void ParseDataflowFilterStepModel(FilterStepConditionalFilterModel model)
		{
			if (model == null) return; 
		
			foreach (var andBlockItem in model.AndBlockConditionItems)
			{
				var sourceName = andBlockItem?.LeftValue?.DataSourceName;
				var columnName = andBlockItem?.LeftValue?.DataSourceColumnName;
				
				// LeftValueType is set before Operator in this initializer, so the setter's
				// operator narrowing runs against the default operator, and the saved operator is
				// then assigned as stored.
				FilterStepConditionBlockItem tmp = new FilterStepConditionBlockItem() 
				{
					LeftValue = andBlockItem.LeftValue?.RawValue,
					LeftValueType = andBlockItem.LeftValueType,
					Operator = andBlockItem.Operator,
					RightValue = andBlockItem.RightValue?.RawValue
				};

				RootFilter.AndBlockConditionItems.Add(tmp);
			}

			foreach (var orBlockItem in model.OrBlockItems)
			{
				FilterStepOrBlockItem tmp = new FilterStepOrBlockItem();

				foreach (var andBlockItem in orBlockItem.AndBlockConditionItems)
				{
					var sourceName = andBlockItem?.LeftValue?.DataSourceName;
					var columnName = andBlockItem?.LeftValue?.DataSourceColumnName;

					FilterStepConditionBlockItem andTmp = new FilterStepConditionBlockItem()
					{
						LeftValue = andBlockItem.LeftValue.RawValue,
						LeftValueType = andBlockItem.LeftValueType,
						Operator = andBlockItem.Operator,
						RightValue = andBlockItem.RightValue.RawValue
					};

					tmp.AndBlockConditionItems.Add(andTmp);
				}

				RootFilter.OrBlockItems.Add(tmp);
			}
		}

		private DataModels.DataElementInfoTypes? ParseLeftDataType(string columnName)
		{
			var foundElement = Columns?.FirstOrDefault(a => a.Name == columnName);
			if (foundElement == null)
				return null;
			
			return foundElement.DataType;
		}

		/// <summary>
		/// Mirrors ParseDataflowFilterStepModel in the other direction, wrapping each raw string in
		/// a new FilterStepConditionalBlockValueDataModel and keeping list order.
		/// </summary>
		public FilterStepConditionalFilterModel CreateFilterModel()
		{
			var model = new FilterStepConditionalFilterModel();

			foreach (var andBlockItem in RootFilter.AndBlockConditionItems)
			{
				var andBlockItemModel = new FilterStepConditionalBlockItemModel()
				{
					LeftValue = new FilterStepConditionalBlockValueDataModel(andBlockItem.LeftValue),
					LeftValueType = andBlockItem.LeftValueType,
					Operator = andBlockItem.Operator,
					RightValue = new FilterStepConditionalBlockValueDataModel(andBlockItem.RightValue)
				};

				model.AndBlockConditionItems.Add(andBlockItemModel);
			}

			foreach (var orBlockItem in RootFilter.OrBlockItems)
			{
				var tmpModel = new FilterStepOrBlockItemModel();

				foreach (var andBlockItem in orBlockItem.AndBlockConditionItems)
				{
					var andBlockItemModel = new FilterStepConditionalBlockItemModel()
					{
						LeftValue = new FilterStepConditionalBlockValueDataModel(andBlockItem.LeftValue),
						LeftValueType = andBlockItem.LeftValueType,
						Operator = andBlockItem.Operator,
						RightValue = new FilterStepConditionalBlockValueDataModel(andBlockItem.RightValue)
					};

					tmpModel.AndBlockConditionItems.Add(andBlockItemModel);
				}

				model.OrBlockItems.Add(tmpModel);
			}

			return model;
		}

		/// <summary>
		/// Builds "return " followed by the root group, then " or " plus each OR group. For root
		/// [A, B] and one OR block [C], the result is "return (A and B) or C", with A, B and C
		/// produced by StepConditionalControlHelper.
		/// </summary>
		public string ConvertToLuaScriptString()
		{
			// An empty root list yields a fixed script and leaves ConditionsValid unchanged.
			if (RootFilter.AndBlockConditionItems.Count <= 0)
				return @"return (index % 2) == 0";

			// The flag starts true, and any condition without a column turns it false during
			// rendering.
			ConditionsValid = true;

			//1(a andblock 1) or 2(a andblock 2) or 3(a andblock 3)... 
			string returnString = "return ";

			returnString += GetScriptStringForBlocks(RootFilter.AndBlockConditionItems);

			var blocksOr = RootFilter.OrBlockItems;
			if (blocksOr.Count > 0)
			{
				foreach (var block in blocksOr)
				{
					returnString += " or ";
					returnString += GetScriptStringForBlocks(block.AndBlockConditionItems);
				}
			}

			return returnString;
		}

		/// <summary>
		/// Parentheses are added only for two or more conditions; an empty list gives an empty
		/// string.
		/// </summary>
		private string GetScriptStringForBlocks(System.Collections.ObjectModel.ObservableCollection<FilterStepConditionBlockItem> blocks)
		{
			string result = string.Empty;

			if (!blocks.Any())
				return result;

			if (blocks.Count > 1)
				result += "(";

			var lastBlockItem = blocks.Last();
			foreach (var block in blocks)
			{
				result += GetCompareScriptString(block.LeftValue, block.LeftValueType, block.Operator, block.RightValue);

				// Each item is compared with the last one through Equals, so " and " goes between
				// conditions but not after the final one.
				if (!block.Equals(lastBlockItem))
				{
					result += " and ";
				}
			}

			if (blocks.Count > 1)
				result += ")";

			return result;
		}

		/// <summary>
		/// A condition with no column adds nothing to the script and marks the filter invalid.
		/// Otherwise Query must already be set, since its Name is passed to the helper.
		/// </summary>
		private string GetCompareScriptString(string columnName, DataElementInfoTypes? valueType, FilterChangerOperators filterOperator, string compareValue)
		{
			string returnValue = string.Empty;

			if (columnName.IsNullOrEmpty())
			{
				ConditionsValid = false;
				return returnValue;
			} 

			returnValue = Obdenix.Designer.Helpers.StepConditionalControlHelper.GetCompareScriptString(columnName, valueType, filterOperator, compareValue, Query.Name);

			return returnValue;
		}
	}

	/// <summary>
	/// Both lists are created once in the constructor and never replaced in this code, so bindings
	/// and the change subscription stay attached.
	/// </summary>
	class DataflowFilter : System.ComponentModel.INotifyPropertyChanged
	{
		public System.Collections.ObjectModel.ObservableCollection<FilterStepConditionBlockItem> AndBlockConditionItems { get; private set; }
		public System.Collections.ObjectModel.ObservableCollection<FilterStepOrBlockItem> OrBlockItems { get; private set; }

		public DataflowFilter() 
		{
			AndBlockConditionItems = new System.Collections.ObjectModel.ObservableCollection<FilterStepConditionBlockItem>();
			OrBlockItems = new System.Collections.ObjectModel.ObservableCollection<FilterStepOrBlockItem>();

			AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
		}


		/// <summary>
		/// When a change leaves the root list empty, whether by removing its last condition or by
		/// Clear, all OR blocks are dropped. The notification then lets bindings on the list
		/// property refresh.
		/// </summary>
		private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if ((sender as System.Collections.IList).Count == 0)
			{
				OrBlockItems.Clear();
			}
			RaisePropertyChanged("AndBlockConditionItems");
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises one PropertyChanged event per name, in order; nothing happens when there are no
		/// subscribers.
		/// </summary>
		public void RaisePropertyChanged(params string[] propertyNames)
		{
			if (this.PropertyChanged != null)
				foreach (var name in propertyNames)
					this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
	}

	/// <summary>
	/// Represents one comparison row. Operator and RightValue are plain properties and raise no
	/// change notification themselves.
	/// </summary>
	class FilterStepConditionBlockItem : Core.ViewModelBase
	{
		private DataModels.DataElementInfoTypes? _leftValueType;
		private string _leftValue;
		public FilterChangerOperators Operator { get; set; }

		/// <summary>
		/// A null type is ignored. Number rejects StartWith and EndsWith, and Boolean also rejects
		/// LE, LT, GE and GT; a rejected operator is reset to EQ before the type is stored.
		/// Operator is announced afterwards because its own setter raises nothing. For example,
		/// switching a StartWith row to Number makes it EQ.
		/// </summary>
		public DataModels.DataElementInfoTypes? LeftValueType
		{
			get { return _leftValueType; }
			set
			{
				if (value != null)
				{
					if (value == DataModels.DataElementInfoTypes.Number)
					{
						if (Operator == FilterChangerOperators.StartWith || Operator == FilterChangerOperators.EndsWith)
							Operator = FilterChangerOperators.EQ;
					}
					else if (value == DataModels.DataElementInfoTypes.Boolean)
					{
						if (Operator == FilterChangerOperators.StartWith || 
							Operator == FilterChangerOperators.EndsWith || 
							Operator == FilterChangerOperators.LE || 
							Operator == FilterChangerOperators.LT || 
							Operator == FilterChangerOperators.GE || 
							Operator == FilterChangerOperators.GT)
						{
							Operator = FilterChangerOperators.EQ;
						}
					}

					SetProperty(value, ref _leftValueType);
					RaisePropertyChanged("Operator");
				}
			}
		}

		public string LeftValue
		{
			get { return _leftValue; }
			set 
			{
				_leftValue = value;
				SetProperty(value, ref _leftValue);
			}
		}

		public string RightValue { get; set; }
	}

	/// <summary>
	/// Unlike DataflowFilter, this OR group only passes on changes to its condition list as a
	/// property notification and never clears anything itself.
	/// </summary>
	class FilterStepOrBlockItem : System.ComponentModel.INotifyPropertyChanged
	{
		public System.Collections.ObjectModel.ObservableCollection<FilterStepConditionBlockItem> AndBlockConditionItems { get; private set; }

		public FilterStepOrBlockItem() 
		{
			AndBlockConditionItems = new System.Collections.ObjectModel.ObservableCollection<FilterStepConditionBlockItem>();
			AndBlockConditionItems.CollectionChanged += AndBlockConditions_CollectionChanged;
		}

		private void AndBlockConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged("AndBlockConditionItems");
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public void RaisePropertyChanged(params string[] propertyNames)
		{
			if (this.PropertyChanged != null)
				foreach (var name in propertyNames)
					this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
	}
}
