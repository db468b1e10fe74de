/*
 * Shows an RTF resource inside a designer item by loading its stream into a RichTextBox. The
 * control is hidden when no resource is set. A Filename property follows the resource's filename
 * unless the user has changed it. The default action opens a picker limited to rich text
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class RichTextItem : DesignerControl<RichTextBox, RichTextInfo>
{
    public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register("Filename", typeof(string), typeof(RichTextItem), new PropertyMetadata(null));

    public RichTextItem(RichTextInfo model)
        : base(model)
    {
    }

    public RichTextItem()
        : this(new RichTextInfo())
    {
    }

    static RichTextItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RichTextItem), new FrameworkPropertyMetadata(typeof(RichTextItem)));
    }

    public string Filename
    {
        get => (string)GetValue(FilenameProperty);
        set => SetValue(FilenameProperty, value);
    }

    protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
    {
        base.OnIsSelectedChanged(oldValue, newValue);

        if (newValue && string.IsNullOrWhiteSpace(this.Model.Filename))
            this.UpdateFilename(true);
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        this.UpdateSource();
        this.UpdateFilename();
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // The template's Mover thumb is assigned to the base Mover property.
        this.Mover = this.GetTemplateChild("Mover") as MoveThumb;
    }

    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        // Both the "Source" name and Resource trigger a reload and a forced filename reset.
        if (propertyName == "Source" || propertyName == nameof(RichTextInfo.Resource))
        {
            this.UpdateSource();
            this.UpdateFilename(true);
        }

        else if (propertyName == nameof(RichTextInfo.Filename))
        {
            this.UpdateFilename();
        }

    }

    private async void UpdateSource()
    {
        if (Model.Resource != null
            && Model.Resource is not null)
        {
            this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            this.BaseControl.Visibility = Visibility.Visible;
            // Selecting everything first makes the load replace the whole document instead of
            // inserting at the caret.
            this.BaseControl.SelectAll();
            TextSelection selection = this.BaseControl.Selection;
            var stream = await Model.Resource.GetStream();
            selection.Load(stream, DataFormats.Rtf);
        }
        else
        {
            this.BaseControl.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Follows the same rules as the PDF viewer, but in the forced case the resource filename is
    /// always written, even over a binding expression. The result is pushed to FilenameProperty
    /// directly, with no binding lookup.
    /// </summary>
    protected void UpdateFilename(bool forceFileNameUpdate = false)
    {
        string resourceFilename = ObdenixProject.Package.Resources.GetResourceFilename(this.Model.Resource);

        if (forceFileNameUpdate || (this.Model.LastResourceFilename == null && this.Model.Filename == null))
        {
            this.Model.Filename = resourceFilename;
        }
        else if (Helpers.BindingHelper.GetBinding(this.Model.Filename) is null && !string.IsNullOrWhiteSpace(this.Model.Filename) && !string.IsNullOrWhiteSpace(resourceFilename) && !this.Model.Filename.Equals(resourceFilename) && this.Model.LastResourceFilename == this.Model.Filename)
        {
            this.Model.Filename = resourceFilename;
        }

        this.UpdateProperty(FilenameProperty, this.Model.Filename);

        this.Model.LastResourceFilename = resourceFilename;
    }

    public static ControlInfo CreateModel()
    {
        return new RichTextInfo();
    }

    public override void DefaultAction()
    {
        if (this.Model is RichTextInfo model)
        {
            using (ObjectContext.BeginScope())
            {
                ObjectContext.Set(ObdenixProject.Package);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // The picker is limited to RichText resources, and the model's resource is
                        // replaced only after a confirmed, non-null choice.
                        SelectResourceDialog dialog = new SelectResourceDialog(ResourceInfoTypes.RichText)
                        {
                            Owner = MainWindow.Current,
                        };

                        if (dialog.ShowDialog() == true)
                        {
                            if (dialog.Resource != null)
                            {
                                model.Resource = dialog.Resource;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.ShowError(MainWindow.Current, ex);
                    }
                }));
            }
        }
    }
}
