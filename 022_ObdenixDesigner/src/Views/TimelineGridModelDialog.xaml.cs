/*
 * Dialog that edits how a timeline grid colours its entries: a list of value-to-colour mappings
 * held by EditTimelineGridDialogViewModel, the source column whose values are matched, and a
 * fallback colour. Both constructors build the view model from a mapping string, fill the column
 * picker with the source's String, Number, Boolean and Time columns, and preselect stored choices.
 * The public constructor also works on a clone of the given model. UpdateModel writes the grid,
 * column and colour back into Model, while DeleteCommand and the new button remove and add
 * mappings in the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Xceed.Wpf.Toolkit;
using Obdenix.Designer.Core;
using ColorPicker = Syncfusion.Windows.Shared.ColorPicker;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaktionslogik für TimelineGridModelDialog.xaml
    /// </summary>
    internal partial class TimelineGridModelDialog : ModelDialog<TimelineGridInfo>
    {
        private ListElementInfo _source;

        /// <summary>
        /// The model which binding infos are edited in this dialog.
        /// </summary>
        public TimelineGridInfo Model { get; private set; } = new TimelineGridInfo();
        /// <summary>
        /// Built in both constructors over DeleteItem, which expects its parameter to be a
        /// TimelineGridValueToColorMapping.
        /// </summary>
        public ICommand DeleteCommand { get; }
        internal EditTimelineGridDialogViewModel ViewModel { get; set; }

        public TimelineGridModelDialog(TimelineGridInfo model, bool hideColumn = false) : base(model)
        {
            InitializeComponent();
            DeleteCommand = new RelayCommand(DeleteItem);

            // Edits go to a clone, while the base class receives the original model and the view
            // model is built from the original's mapping string.
            Model = (TimelineGridInfo)model.Clone();
            // With hideColumn set, no source is required, because the column picker is neither
            // shown nor filled.
            if (!hideColumn && model.Source.IsNullOrEmpty())
            {
                throw new Obdenix.Common.Exceptions.MessageException(ResourcesHelper.GetValue("TimelineGridModelDialog_NoSourceIsBoundToThisObject_PleaseChooseASource_"));
            }

            ViewModel = new EditTimelineGridDialogViewModel(model.ValueToColorMapping);
            ColumnsGrid.ItemsSource = ViewModel.ValueToColors;

            if (hideColumn)
            {
                // Hidden keeps the column panel's layout space, and the colour panel is moved to
                // grid column 0.
                ColumnStackPanel.Visibility = Visibility.Hidden;
                Grid.SetColumn(ColorStackPanel, 0);
            }
            else
            {
                // A source that is not a list element gives null here, and the column picker
                // below is then left empty.
                var datasource = model.Source.GetBinding().Source as ListElementInfo;
                var allowedTypes = new List<DataElementInfoTypes> { 
                    DataElementInfoTypes.String, 
                    DataElementInfoTypes.Number, 
                    DataElementInfoTypes.Boolean, 
                    DataElementInfoTypes.Time };

                // Only the four listed data types can be picked, because IndexOf returns -1 for
                // any other type.
                this.SourceColumnList.ItemsSource = datasource?.Columns.Where(i => allowedTypes.IndexOf(i.DataType) >= 0).ToArray();

                if (!Model.ColumnNameColor.IsNullOrEmpty())
                {
                    this.SourceColumnList.SelectedItem = datasource?.Columns.Where(i => i.Name == Model.ColumnNameColor).FirstOrDefault();
                }
            }

            if(!Model.MappingFallbackColor.IsNullOrEmpty())
            {
                // The stored string must be in a form ColorConverter accepts, such as the
                // #AARRGGBB text that UpdateModel writes; red round-trips as #FFFF0000.
                this.MappingFallbackColorBox.SelectedColor = (Color)ColorConverter.ConvertFromString(Model.MappingFallbackColor);
            }
        }


        internal TimelineGridModelDialog(string bindingString, ListElementInfo source) : base(new TimelineGridInfo())
        {
            InitializeComponent();
            DeleteCommand = new RelayCommand(DeleteItem);

            this.TryRun(() =>
            {
                ViewModel = new EditTimelineGridDialogViewModel(bindingString);
                ColumnsGrid.ItemsSource = ViewModel.ValueToColors;

                _source = source;
                var allowedTypes = new List<DataElementInfoTypes>
                {
                    DataElementInfoTypes.String,
                    DataElementInfoTypes.Number,
                    DataElementInfoTypes.Boolean,
                    DataElementInfoTypes.Time
                };

                SourceColumnList.ItemsSource = source.Columns.Where(i => allowedTypes.IndexOf(i.DataType) >= 0).ToArray();

                // Model here is the new TimelineGridInfo created by the property initializer, so
                // these checks read its initial values.
                if (!Model.ColumnNameColor.IsNullOrEmpty())
                {
                    this.SourceColumnList.SelectedItem = source.Columns.Where(i => i.Name == Model.ColumnNameColor).FirstOrDefault();
                }

                if (!Model.MappingFallbackColor.IsNullOrEmpty())
                {
                    this.MappingFallbackColorBox.SelectedColor = (Color)ColorConverter.ConvertFromString(Model.MappingFallbackColor);
                }
            });
        }

        private void DeleteItem(object parameter)
        {
            this.TryRun(() =>
            {
                // A null parameter is ignored; anything else is cast and removed from the view
                // model's collection.
                if (parameter != null)
                {
                    var item = (TimelineGridValueToColorMapping)parameter;
                    
                    ViewModel.ValueToColors.Remove(item);
                }
            });
        }

        protected override bool UpdateModel()
        {
            Model.ValueToColorMapping = ViewModel.GetBindingString();

			// The column name and fallback colour are only overwritten when something is selected;
			// otherwise the cloned values are kept.
			if (SourceColumnList.SelectedItem != null)
			{
				Model.ColumnNameColor = ((ListElementColumnInfo)SourceColumnList.SelectedItem).Name;
			}

            if (this.MappingFallbackColorBox.SelectedColor != null)
            {
                Model.MappingFallbackColor = this.MappingFallbackColorBox.SelectedColor.ToString();
            }

			// Always reports success.
			return true;
		}

        private void OnNewButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Each click adds a mapping preset to value XXX and red, which can then be changed
                // in the grid.
                var newElement = new TimelineGridValueToColorMapping() {
                    DataValue = "XXX",
                    Color = (Color)ColorConverter.ConvertFromString("Red")
                };

                ViewModel.AddColumn(newElement);
            });
        }
    }
}
