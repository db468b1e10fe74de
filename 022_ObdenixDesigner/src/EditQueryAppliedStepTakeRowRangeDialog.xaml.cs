/*
 * Edits a take-row-range step: the user picks a range kind and fills in a row count and a starting
 * index. The constructor copies the three model values into bindable properties. Setting
 * SelectedRange switches between the Singular and Multiple control groups. The model is written
 * only when OK is clicked, so Cancel leaves it as it was.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;
using System.ComponentModel;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditQueryAppliedStepTakeRowRangeDialog.xaml
/// </summary>
internal partial class EditQueryAppliedStepTakeRowRangeDialog : AppliedStepDialog<QueryListElementAppliedStepTakeRowRangeInfo>, INotifyPropertyChanged
{
    /// <summary>
    /// Assigning SelectedRange also updates which control group is shown, so the view follows the
    /// chosen range kind immediately.
    /// </summary>
    private DataflowRangeDirection _selectedRange;
    public DataflowRangeDirection SelectedRange
    {
        get => this._selectedRange;
        set
        {
            this._selectedRange = value;
            this.UpdateVisibleControls();

            this.OnPropertyChanged(nameof(this.SelectedRange));
        }
    }

    private int _rowCount;
    public int RowCount
    {
        get => this._rowCount;
        set
        {
            this._rowCount = value;
            this.OnPropertyChanged(nameof(this.RowCount));
        }
    }

    private int _startingIndex;
    public int StartingIndex
    {
        get => this._startingIndex;
        set
        {
            this._startingIndex = value;
            this.OnPropertyChanged(nameof(this.StartingIndex));
        }
    }

    /// <summary>
    /// Get and Top show the Singular group and hide Multiple, and Range does the reverse. Any other
    /// value leaves both visibilities as they were.
    /// </summary>
    private void UpdateVisibleControls()
    {
        switch (this.SelectedRange)
        {
            case DataflowRangeDirection.Get:
            case DataflowRangeDirection.Top:
                this.Singular.Visibility = Visibility.Visible;
                this.Multiple.Visibility = Visibility.Collapsed;
                break;
            case DataflowRangeDirection.Range:
                this.Singular.Visibility = Visibility.Collapsed;
                this.Multiple.Visibility = Visibility.Visible;
                break;
        }
    }

    public EditQueryAppliedStepTakeRowRangeDialog(QueryListElementAppliedStepTakeRowRangeInfo model, QueryListElementInfo query)
        : base(model, query)
    {
        this.InitializeComponent();

        // SelectedRange is assigned after InitializeComponent because its setter calls
        // UpdateVisibleControls, which uses the Singular and Multiple controls created there.
        var selectedRange = model.Range;
        this.SelectedRange = selectedRange;

        var rowCount = model.RowCount;
        this.RowCount = rowCount;

        var startingIndex = model.StartingIndex;
        this.StartingIndex = startingIndex;
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Copies all three edited values back to the model before closing with a true result.
            this.Model.Range = this.SelectedRange;
            this.Model.StartingIndex = this.StartingIndex;
            this.Model.RowCount = this.RowCount;

            this.DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            this.DialogResult = false;
        });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
