/*
 * Lets the user choose Microsoft Graph data-source types, shown as one checkbox per enum value
 * with a select-all box above them. Types passed as locked, plus the type given first, start
 * checked and disabled and stay in the result. The select-all box and the individual boxes drive
 * each other through their Checked and Unchecked handlers, and _uncheckDone stops an individual
 * uncheck from clearing every box. On OK the checked types are stored in
 * SelectedMicrosoftGraphDatasourceTypes; on Cancel that property stays null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class MicrosoftGraphSelectScopesDialog : ObdenixWindow
{
    private Window _parentWindow;
    private CheckBox _selectAllCheckBox;

    /// <summary>
    /// True except while IndividualCheckBox_Unchecked clears the select-all box;
    /// SelectAllCheckBox_Unchecked clears the other boxes only when it is true.
    /// </summary>
    private bool _uncheckDone = true;

    private MicrosoftGraphDatasourceType _microsoftGraphDatasourceType;

    private List<CheckBox> _checkboxes = new List<CheckBox>();
    private HashSet<MicrosoftGraphDatasourceType> _lockedTypes;

    public List<MicrosoftGraphDatasourceType> SelectedMicrosoftGraphDatasourceTypes { get; private set; }

    internal MicrosoftGraphSelectScopesDialog(MicrosoftGraphDatasourceType microsoftGraphDatasourceType) :
        this(microsoftGraphDatasourceType, null)
    {
    }
    internal MicrosoftGraphSelectScopesDialog(MicrosoftGraphDatasourceType microsoftGraphDatasourceType, IEnumerable<MicrosoftGraphDatasourceType> lockedTypes)
    {
        WindowExtensions.TryRun(this, () =>
        {
            _microsoftGraphDatasourceType = microsoftGraphDatasourceType;
            // The primary type is always added to the locked set, so it is checked and returned
            // even when lockedTypes is null.
            _lockedTypes = new HashSet<MicrosoftGraphDatasourceType>(lockedTypes ?? Enumerable.Empty<MicrosoftGraphDatasourceType>()) { microsoftGraphDatasourceType };
            InitializeComponent();
            _parentWindow = this.GetParentOfTypeOrBaseType<Window>();
        });
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        CreateCheckboxes();
    }

    private void CreateCheckboxes()
    {
        _selectAllCheckBox = new CheckBox
        {
            Content = ResourcesHelper.GetValue("_General_SelectAll")
        };
        _selectAllCheckBox.Checked += SelectAllCheckBox_Checked;
        _selectAllCheckBox.Unchecked += SelectAllCheckBox_Unchecked;

        var selectAllStack = new StackPanel { Orientation = Orientation.Horizontal };
        selectAllStack.Children.Add(_selectAllCheckBox);
        Grid.SetRow(selectAllStack, 0);
        Grid.SetColumn(selectAllStack, 0);
        MicrosoftGraphDatasourceTypeGrid.Children.Add(selectAllStack);

        int row = 1;
        int col = 0;

        // Enum.GetValues orders values by their underlying number, which fixes both the layout
        // order and the order of the result list.
        foreach (MicrosoftGraphDatasourceType scope in Enum.GetValues(typeof(MicrosoftGraphDatasourceType)).Cast<MicrosoftGraphDatasourceType>())
        {
            bool shouldBeChecked = _lockedTypes.Contains(scope);

            // Locked boxes are disabled so the user cannot clear them; IsChecked is set before the
            // handlers are attached, so no handler runs while boxes are built.
            var checkBox = new CheckBox
            {
                Content = ResourcesHelper.GetValue(((DisplayAttribute)EnumHelper.GetAttributeOfType<DisplayAttribute>(scope)).Name),
                Tag = scope,
                IsChecked = shouldBeChecked,
                IsHitTestVisible = !shouldBeChecked,
                IsEnabled = !shouldBeChecked
            };
            checkBox.Checked += IndividualCheckBox_Checked;
            checkBox.Unchecked += IndividualCheckBox_Unchecked;

            var stack = new StackPanel { Orientation = Orientation.Horizontal };
            stack.Children.Add(checkBox);
            // Boxes fill two columns from row 1 down, below the select-all row: three types go to
            // (1,0), (1,1) and (2,0), and an auto-height row is added whenever the grid has too
            // few.
            if (row >= MicrosoftGraphDatasourceTypeGrid.RowDefinitions.Count)
            {
                MicrosoftGraphDatasourceTypeGrid.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });
            }
            Grid.SetRow(stack, row);
            Grid.SetColumn(stack, col);

            MicrosoftGraphDatasourceTypeGrid.Children.Add(stack);

            _checkboxes.Add(checkBox);

            col = col == 0 ? 1 : 0;
            if (col == 0)
            {
                row++;
            }
        }
    }

    private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var checkbox in _checkboxes)
        {
            checkbox.IsChecked = true;
        }
    }

    private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (_uncheckDone)
        {
            foreach (var checkbox in _checkboxes)
            {
                // Locked boxes are skipped so they stay checked.
                if (!_lockedTypes.Contains((MicrosoftGraphDatasourceType)checkbox.Tag))
                {
                    checkbox.IsChecked = false;
                }
            }
        }
    }

    private void IndividualCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        // Locked, disabled boxes are ignored; once every enabled box is checked, checking
        // select-all re-runs SelectAllCheckBox_Checked, which changes nothing further.
        if (_checkboxes.Where(cb => cb.IsEnabled).All(cb => cb.IsChecked == true))
        {
            _selectAllCheckBox.IsChecked = true;
        }
    }

    private void IndividualCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        // Clearing select-all would otherwise run its handler and uncheck every box; lowering the
        // flag makes only the select-all box show the partial selection.
        _uncheckDone = false;
        _selectAllCheckBox.IsChecked = false;
        _uncheckDone = true;
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // Locked boxes stay checked, so their types are always part of this list.
            var selectedComponents = _checkboxes
                .Where(cb => cb.IsChecked == true)
                .Select(cb => (MicrosoftGraphDatasourceType)cb.Tag)
                .ToList();

            SelectedMicrosoftGraphDatasourceTypes = selectedComponents;
            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            DialogResult = false;
        });
    }
}
