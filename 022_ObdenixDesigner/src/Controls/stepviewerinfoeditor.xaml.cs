/*
 * Handles the editor's create-parts-list button for a step viewer. It builds a new list variable
 * with name, group, visible and active columns and adds it under the project's variable root. It
 * then points the bound StepViewerInfo's Source and column-name settings at that list and asks the
 * helper to fill it. These changes run inside one undo scope, and any exception is shown in an
 * error box.
 */
using System;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class StepViewerInfoEditor
    {
        /// <summary>
        /// These names serve both as the list's column names and as the model's column-name
        /// settings, so the two always match.
        /// </summary>
        private const string PartNameColumn    = "Name";
        private const string PartGroupColumn   = "Group";
        private const string PartVisibleColumn = "Visible";
        private const string PartActiveColumn  = "Active";

        public StepViewerInfoEditor()
        {
            InitializeComponent();
        }

        private void CreatePartsList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns silently when no StepViewerInfo is bound, no package is loaded or there
                // is no variable root.
                if (!(DataContext is StepViewerInfo model))
                    return;

                PackageInfo package = ObdenixProject.Package;
                if (package == null)
                    return;

                var variableRoot = MainWindow.Current.GetVariableRoot();
                if (variableRoot == null)
                    return;

                string[] existing = package.Data.Elements.Select(element => element.Name).ToArray();
                // The base name is the model name, or StepViewer when blank, plus Parts, made
                // unique against existing element names; a model named Pump gives PumpParts.
                string listName = Obdenix.Common.Helpers.NameHelper.CreateUniqueName(
                    (model.Name.IsNullOrWhiteSpace() ? "StepViewer" : model.Name) + "Parts", existing, 0);

                var listElement = new ObdenixListElementInfo {Name = listName};
                listElement.Columns.Add(NewColumn(PartNameColumn, DataElementInfoTypes.String));
                listElement.Columns.Add(NewColumn(PartGroupColumn, DataElementInfoTypes.String));
                listElement.Columns.Add(NewColumn(PartVisibleColumn, DataElementInfoTypes.Boolean));
                listElement.Columns.Add(NewColumn(PartActiveColumn, DataElementInfoTypes.Boolean));

                // Adding the variable and rebinding the model share one undo scope, so they undo
                // as a single step.
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
                    MainWindow.Current.ViewModel.CurrentScreenIndex,
                    ResourcesHelper.GetValue("StepViewerInfo_CreatePartsList"), false))
                {
                    MainWindow.Current.ViewModel.AddVariable(listElement, variableRoot);
                    model.Source             = DesignerBinding.CreateFrom(listName).ToDesignerBindingString();
                    model.ColumnNameName     = PartNameColumn;
                    model.ColumnNameGroup    = PartGroupColumn;
                    model.ColumnNameVisible  = PartVisibleColumn;
                    model.ColumnNameActive   = PartActiveColumn;
                    StepViewerPartsListHelper.TryFill(model);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Builds a column whose display name and element name are the same string.
        /// </summary>
        private static ListElementColumnInfo NewColumn(string name, DataElementInfoTypes dataType)
        {
            return new ListElementColumnInfo {Name = name, ElementName = name, DataType = dataType};
        }
    }
}
