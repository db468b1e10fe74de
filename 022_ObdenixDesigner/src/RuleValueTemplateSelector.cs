using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Selects the <see cref="RuleBasedTemplateInfo.Rules"/> value selectors based on the rule's data type.
    /// </summary>


    internal class RuleValueTemplateSelector : DataTemplateSelector
    {

        /// <summary>
        /// Gets or sets the text template.
        /// </summary>
        /// <value>The text template.</value>
        public DataTemplate TextTemplate { get; set; }


        /// <summary>
        /// Gets or sets the boolean template.
        /// </summary>
        /// <value>The boolean template.</value>
        public DataTemplate BooleanTemplate { get; set; }

       

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>The columns.</value>
        public ListElementColumnInfoCollection Columns { get; set; }


        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate" /> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Rules with a column that is missing or unknown, or used before Columns is set, fall
            // back to the text template.
            if (item is ObdenixTemplateSelectorRule rule && Columns != null && (Columns[rule.ColumnName] != null))
            {
                // Only Boolean columns get the true/false combo box; Number, String and every
                // other type are edited as free text.
                if (Columns[rule.ColumnName].DataType == DataElementInfoTypes.Boolean)
                {
                    return BooleanTemplate;
                }
                else
                {
                    return TextTemplate;
                }
            }

            return TextTemplate;

        }


    }
}
