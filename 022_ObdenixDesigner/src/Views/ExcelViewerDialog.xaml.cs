/*
 * Lets the user choose an Excel resource, a worksheet, one of that worksheet's charts and a
 * refresh time, and writes them into the ExcelViewerInfo model. GetExcelMetaData opens the
 * workbook with Syncfusion XlsIO. It fills WorksheetsList with the sheets that hold charts, and a
 * map from each such sheet name to its chart names. Choosing a worksheet in the combo then swaps
 * ChartsList to that sheet's charts. Metadata is reloaded on load, after a new resource is picked,
 * and when the worksheet drop-down opens empty. The model itself is written only in UpdateModel.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaction logic for ExcelViewerDialog.xaml
    /// </summary>
    internal partial class ExcelViewerDialog : ModelDialog<ExcelViewerInfo>, INotifyPropertyChanged
    {
       
        /// <summary>
        /// Worksheet names shown in the worksheet combo; only sheets with at least one chart are
        /// added, and the observable collection lets Clear and Add reach the UI directly.
        /// </summary>
        private ObservableCollection<string> _worksheetsList = new ObservableCollection<string>();
        public ObservableCollection<string> WorksheetsList
        {
            get
            {
                return _worksheetsList;
            }
            set
            {
                if (_worksheetsList != value)
                {
                    _worksheetsList = value;
                    OnPropertyChanged(nameof(WorksheetsList));
                }
            }
        }

        /// <summary>
        /// Chart names for the current worksheet; a plain List raises no notice on Clear or Add, so
        /// the UI only sees a new list when one is assigned through this setter.
        /// </summary>
        private List<string> _chartsList = new List<string>();
        public List<string> ChartsList
        {
            get
            {
                return _chartsList;
            }
            set
            {
                if (_chartsList != value)
                {
                    _chartsList = value;
                    OnPropertyChanged(nameof(ChartsList));
                }
            }
        }

        /// <summary>
        /// Sheet name to chart names in workbook order, holding only sheets that have charts;
        /// rebuilt from scratch on every GetExcelMetaData call.
        /// </summary>
        private readonly Dictionary<string, List<string>> _chartsPerWorksheet = new Dictionary<string, List<string>>();
        /// <summary>
        /// Resource picked in this dialog, kept apart from Model.Resource until UpdateModel copies
        /// it across.
        /// </summary>
        private ResourceInfo _resource;

        private bool _isDocumentSelected;
        public bool IsDocumentSelected
        {
            get
            {
                return _isDocumentSelected;
            }

            set
            {
                if (this._isDocumentSelected != value)
                {
                    this._isDocumentSelected = value;
                    OnPropertyChanged(nameof(IsDocumentSelected));
                }
            }
        }



        private string _workSheet;
        public string WorkSheet
        {
            get
            {
                return _workSheet;
            }
            set
            {
                if (this._workSheet != value)
                {
                    this._workSheet = value;
                    OnPropertyChanged(nameof(WorkSheet));
                }
            }
        }

        private string _chart;
        public string Chart
        {
            get
            {
                return _chart;
            }
            set
            {
                if (this._chart != value)
                {
                    this._chart = value;
                    OnPropertyChanged(nameof(Chart));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ExcelViewerDialog(ExcelViewerInfo model) : base(model)
        {
            InitializeComponent();
        }

        public ExcelViewerDialog() : base(new ExcelViewerInfo())
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fills the text boxes from the model and, when a resource is set, loads the workbook
        /// metadata before restoring the saved worksheet and chart.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshTimeTextBox.Text = Model.RefreshTime.ToString();
            this.ResourceTextBox.Text = this.Model.Resource?.FileName;
            this._resource = this.Model.Resource;

            if (this.Model.Resource != null)
            {
                await GetExcelMetaData();

                // If Model.WorkSheet is null or no longer names a sheet with charts, the
                // dictionary lookup throws and the error is ignored, leaving the chart list as
                // loaded.
                try
                {
                    this.ChartsList = this._chartsPerWorksheet[this.Model.WorkSheet].ToList();
                    this.ChartCombo.SelectedIndex = 0;
                }
                catch (Exception)
                {

                }

                // Assigned after the first-chart default above so the model's saved worksheet and
                // chart are the values left in WorkSheet and Chart.
                this.WorkSheet = this.Model.WorkSheet;
                this.Chart = this.Model.Chart;
            }
        }

        /// <summary>
        /// Rejects a missing resource or a refresh time that is not an integer ("30" passes, "30s"
        /// or empty fails); all four model fields are written only after both checks pass.
        /// </summary>
        protected override bool UpdateModel()
        {
            if (this._resource == null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ExcelViewerDialog_ChooseAValidResource"));
                return false;
            }

            if (!int.TryParse(this.RefreshTimeTextBox.Text, out int refreshTime))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidRefreshTime"));
                return false;
            }

            this.Model.Resource = this._resource;
            this.Model.RefreshTime = refreshTime;
            this.Model.WorkSheet = this.WorkSheet;
            this.Model.Chart = this.Chart;

            return true;
        }

        /// <summary>
        /// Reads the workbook's sheet and chart names under a loading message and rebuilds the
        /// worksheet list, the chart map and the combo's text.
        /// </summary>
        private async Task GetExcelMetaData()
        {
            await this.TryRunAsync(async () =>
            {
                await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingExcelSheets_"), async () =>
                 {
                     Stream stream = null;
                     stream = await this._resource.GetStream();

                     // For file resources the stream from GetStream is disposed and replaced by
                     // the copy with the same file name in the designer's temp package resources
                     // folder.
                     if (this._resource is FileResourceInfo fileResourceInfo)
                     {
                         //get latest resource from the temp folder
                         var filePath = Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, fileResourceInfo.FileName);
                         stream?.Dispose();
                         stream = File.OpenRead(filePath);
                     }

                     // Both the stream and the XlsIO engine are disposed once the names have been
                     // read.
                     using (stream)
                     using (ExcelEngine excelEngine = new ExcelEngine())
                     {
                         var workbook = excelEngine.Excel.Workbooks.Open(stream);

                         // Records whether the combo's current text matches a sheet in this
                         // workbook; if none matches, the text falls back to the first sheet,
                         // which may have no charts.
                         bool changeWorksheet = false;
                         this.Chart = null;

                         this.WorksheetsList.Clear();
                         this.ChartsList.Clear();
                         this._chartsPerWorksheet.Clear();
                         foreach (IWorksheet loopWorksheets in workbook.Worksheets)
                         {
                             // Sheets without charts get no list entry, and a repeated name is
                             // added only once.
                             if (!this._chartsPerWorksheet.ContainsKey(loopWorksheets.Name) && loopWorksheets.Charts.Count > 0)
                             {
                                 this.WorksheetsList.Add(loopWorksheets.Name);
                                 this._chartsPerWorksheet.Add(loopWorksheets.Name, new List<string>());
                             }

                             if (loopWorksheets.Name.Equals(this.WorksheetCombo.Text))
                             {
                                 changeWorksheet = true;
                             }

                             // For a chart-less sheet this loop has no iterations, so the indexer
                             // is never reached for a key that was not added.
                             foreach (IChart loopCharts in loopWorksheets.Charts)
                             {
                                 this._chartsPerWorksheet[loopWorksheets.Name].Add(loopCharts.Name);
                             }
                         }

                         if (!changeWorksheet)
                         {
                             this.WorksheetCombo.Text = workbook.Worksheets[0].Name;
                         }
                     }
                 }).Handle();
            });

            // An empty combo after loading means no sheet was added, because the workbook had no
            // charts or loading failed.
            if (this.WorksheetCombo.Items.Count == 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ExcelViewerDialog_NoChartWasFoundInTheExcelFile"));
            }
        }

        /// <summary>
        /// Opens a resource picker limited to Excel resources; on OK it stores the choice, shows
        /// its file name and reloads the sheet and chart names.
        /// </summary>
        private async void ResourceButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var resourceDialog = new SelectResourceDialog(ResourceInfoTypes.Excel)
                {
                    Owner = this
                };

                if (resourceDialog.ShowDialog().GetValueOrDefault())
                {
                    this._resource = resourceDialog.Resource;
                    this.ResourceTextBox.Text = resourceDialog.Resource?.FileName;
                    this.GetExcelMetaData();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.UpdateModel();

            base.OnOKButtonClick(sender, e);
        }

        /// <summary>
        /// Loads the metadata when the drop-down opens with nothing in it, for example after an
        /// earlier load found no charts.
        /// </summary>
        private void WorksheetCombo_DropDownOpened(object sender, EventArgs e)
        {
            if (this.WorksheetCombo.Items.Count < 1)
            {
                this.GetExcelMetaData();
            }
        }

        /// <summary>
        /// Replaces the chart list with a copy of the chosen sheet's charts and selects the first
        /// one; a null selection, such as while the list is being cleared, is ignored.
        /// </summary>
        private void WorksheetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var worksheet = (sender as ComboBox)?.SelectedValue;
            if (worksheet == null)
            {
                return;
            }

            this.ChartsList.Clear();
            this.ChartsList = this._chartsPerWorksheet[worksheet.ToString()].ToList();
            this.ChartCombo.SelectedIndex = 0;
        }
    }
}
