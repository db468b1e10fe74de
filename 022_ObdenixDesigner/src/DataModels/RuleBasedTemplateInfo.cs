/*
 * Pairs a TemplateInfo with a name and a rules string, and keeps such pairs in a collection that
 * clones item by item. The template is deep-copied on clone, so a copied entry can be edited
 * without touching the source's TemplateInfo.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Scripting;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    [DisplayName("Rule Base Template")]
    class RuleBasedTemplateInfo : InfoObject
    {
        private string _name;
        private string _rules;
        private TemplateInfo _template;

        public string Name
        {
            get => _name;
            set => this.SetProperty(value, ref _name);
        }

        public string Rules
        {
            get => _rules;
            set => this.SetProperty(value, ref _rules);
        }

        public TemplateInfo Template
        {
            get => _template;
            // Template is the only property here that passes true as the third argument to
            // SetProperty.
            set => this.SetProperty(value, ref _template, true);
        }

        public RuleBasedTemplateInfo()
        {
            Template = new TemplateInfo();
            // Runs after the default template is assigned, so a new object does not start out
            // marked as changed.
            SetUnchanged();
        }

        #region Overrides of InfoObject

        protected override object CloneOverride()
        {
            return new RuleBasedTemplateInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<RuleBasedTemplateInfo>(c =>
            {
                c.Name = Name;
                c.Rules = Rules;
                // The null-conditional call keeps a missing template null in the clone instead of
                // throwing.
                c.Template = Template?.Clone() as TemplateInfo;
            }));
        }

        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
            // A data element rename only reaches the template; Name and Rules are left as they
            // are.
            Template.UpdateDataElementReferences(oldName, newName);            
        }

        #endregion
    }

    class RuleBasedTemplateInfoCollection : InfoObjectCollection<RuleBasedTemplateInfo>
    {
        #region Overrides of InfoObjectCollection<RuleBasedTemplateInfo>

        protected override object CloneOverride()
        {
            var result = new RuleBasedTemplateInfoCollection();
            // Each item is cloned into the new collection, so the result shares no item objects
            // with this one.
            foreach (var objectInfo in this)
            {
                result.Add(objectInfo.Clone() as RuleBasedTemplateInfo);
            }

            return result;
        }

        #endregion
    }
}
