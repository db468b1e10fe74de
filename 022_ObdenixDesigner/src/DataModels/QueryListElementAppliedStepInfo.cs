/*
 * Base type for one applied step in a query's step list. Each concrete step keeps its settings in
 * change-tracked properties, can add parameters through AddParameters, and writes its own script
 * lines through ToScriptCode. The display name comes from a DisplayNameAttribute (or a subclass of
 * it) on the concrete class, or else from the class name with its fixed prefix and suffix removed
 * and split on capitals, plus optional extra text from the subclass. A step is editable only when
 * its class carries an AssociatedDialog attribute.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    internal abstract class QueryListElementAppliedStepInfo : InfoObject
    {
        /// <summary>
        /// Steps start enabled. The collection skips disabled steps when it builds script, but
        /// IsEnabled is still serialized.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isQuickAdd;
        private QueryListStepCategories _category;
        private string _icon;
        private string _previewImage;
        private string _previewDescription;
        private string _previewInfo;
        private string _stepName;

        /// <summary>
        /// IsQuickAdd, Category, Icon, PreviewImage and PreviewDescription are excluded from JSON,
        /// so on load they keep the values set by each subclass constructor. PreviewInfo and
        /// StepName are saved.
        /// </summary>
        [JsonIgnore]
        public bool IsQuickAdd
        {
            get => _isQuickAdd;
            set => SetProperty(value, ref _isQuickAdd);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(value, ref _isEnabled);
        }

        [JsonIgnore]
        public QueryListStepCategories Category
        {
            get => _category;
            set => SetProperty(value, ref _category);
        }

        [JsonIgnore]
        public string Icon
        {
            get => _icon;
            set => SetProperty(value, ref _icon);
        }

        [JsonIgnore]
        public string PreviewImage
        {
            get => _previewImage;
            set => SetProperty(value, ref _previewImage);
        }

        [JsonIgnore]
        public string PreviewDescription
        {
            get => _previewDescription;
            set => SetProperty(value, ref _previewDescription);
        }

        public string PreviewInfo
        {
            get => _previewInfo;
            set => SetProperty(value, ref _previewInfo);
        }

        public string StepName
        {
            get => _stepName;
            set => SetProperty(value, ref _stepName);
        }

        [JsonIgnore]
        [Browsable(false)]
        public virtual bool CanDelete => true;

        /// <summary>
        /// True only when the concrete class has an AssociatedDialog attribute, as checked by
        /// HasAssociatedDialog.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public virtual bool CanEdit => HasAssociatedDialog();

        [JsonIgnore]
        [Browsable(false)]
        public string DisplayName => GetDisplayName();

        /// <summary>
        /// Pack URI folder for preview images. Subclasses append a file name, e.g. "17_Join.gif".
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        protected string PreviewImageBaseUrl => "pack://application:,,,/Resources/Images/Dataflows/";

        /// <summary>
        /// This property is not marked JsonIgnore, so the concrete class name is written with the
        /// step's serialized data.
        /// </summary>
        [Browsable(false)]
        public string AppliedStepTypeName => GetType().Name;

        protected QueryListElementAppliedStepInfo()
        {
        }

        public virtual void AddParameters(QueryListElementVariableInfoCollection variables)
        {
        }

        public abstract void ToScriptCode(QueryListElementVariableInfoCollection variables, StringBuilder code);

        public string GetTypeID()
        {
            // Every occurrence of each text is removed, e.g.
            // QueryListElementAppliedStepRemoveDuplicatesInfo becomes "RemoveDuplicates".
            return GetType().Name.Replace("QueryListElementAppliedStep", string.Empty).Replace("Info", string.Empty);
        }

        public string GetDisplayName(bool addExtraText = true)
        {
            // GetCustomAttribute is called with inherit false, so only an attribute on the
            // concrete class counts. When extra text exists, the result becomes "<name>
            // (<extra>)", e.g. a join whose right source is "Orders" ends with " (Orders)".
            string displayName = GetType().GetCustomAttribute<DisplayNameAttribute>(false)?.DisplayName ?? GetTypeID().SplitOnCapitalLetters();
            if (addExtraText)
            {
                string extraText = GetDisplayNameExtraText();
                if (!extraText.IsNullOrEmpty())
                {
                    displayName += $" ({extraText})";
                }
            }
            return displayName;
        }

        public bool HasAssociatedDialog()
        {
            return GetType().GetCustomAttribute(typeof(AssociatedDialogAttribute)) != null;
        }

        protected virtual string GetDisplayNameExtraText()
        {
            return null;
        }

        /// <summary>
        /// Validation messages use this to name the owning query. It falls back to "?" when
        /// ObjectContext holds no QueryListElementInfo.
        /// </summary>
        protected string GetParentQueryName()
        {
            return ObjectContext.Get<QueryListElementInfo>()?.Name ?? "?";
        }

        /// <summary>
        /// Only IsEnabled and StepName are copied here. The presentation values on the clone are
        /// whatever its own constructor set, and subclasses copy their own fields before calling
        /// this.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<QueryListElementAppliedStepInfo>(delegate (QueryListElementAppliedStepInfo c)
            {
                c.IsEnabled = IsEnabled;
                c.StepName = StepName;
            }));
        }
    }
}
