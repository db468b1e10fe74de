/*
 * Represents one document tab. It wraps a DocumentViewModel and shows its display name as the
 * title, with " *" appended while the package has unsaved changes. It also carries automation ids
 * derived from the tab's position. The title is computed in the constructor and again only when
 * RefreshTitle is called, and the ids stay null until SetPosition runs.
 */
using Obdenix.Designer.Core;
using System.Globalization;

namespace Obdenix.Designer.ViewModels
{
    internal sealed class DesignerTabItem : ViewModelBase
    {
        private string _title;
        private bool _isActive;
        private string _automationId;
        private string _closeButtonAutomationId;

        public DesignerTabItem(DocumentViewModel document)
        {
            Document = document;
            RefreshTitle();
        }

        public DocumentViewModel Document { get; }

        public string AutomationId
        {
            get { return _automationId; }
            private set { SetProperty(value, ref _automationId, "AutomationId"); }
        }

        public string CloseButtonAutomationId
        {
            get { return _closeButtonAutomationId; }
            private set { SetProperty(value, ref _closeButtonAutomationId, "CloseButtonAutomationId"); }
        }

        public void SetPosition(int index)
        {
            // Invariant culture keeps the digits the same in every locale; index 3 gives
            // TabStrip_Tab_3 and TabStrip_Button_CloseTab_3.
            AutomationId = "TabStrip_Tab_" + index.ToString(CultureInfo.InvariantCulture);
            CloseButtonAutomationId = "TabStrip_Button_CloseTab_" + index.ToString(CultureInfo.InvariantCulture);
        }

        public string Title
        {
            get { return _title; }
            private set { SetProperty(value, ref _title, "Title"); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(value, ref _isActive, "IsActive"); }
        }

        public void RefreshTitle()
        {
            string title = Document.GetDisplayName();
            // A document with no package gets no marker.
            if (Document.Package != null && Document.Package.HasChanges)
            {
                title = title + " *";
            }

            Title = title;
        }
    }
}
