/*
 * Templated selector that keeps a combo box of animation choices in step with a string Definition
 * property. A change to Definition parses the string and selects the entry of the same animation
 * type. A user's choice in the combo box is turned back into a string, stored in Definition, and
 * announced through the bubbling Updated event. An _updating flag keeps these two directions from
 * triggering each other. Until the template supplies the combo box, selection syncing is skipped,
 * and UpdateVisual applies the current Definition again.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;
using Syncfusion.Data.Extensions;

namespace Obdenix.Designer.Controls
{
    internal class CustomAnimationSelectionBox : TemplateControl
    {
        /// <summary>
        /// True while SetSelectedDefinition changes the combo box. The selection handler then does
        /// nothing, so this change neither rewrites Definition nor raises Updated.
        /// </summary>
        private bool _updating;

        public static readonly RoutedEvent UpdatedEvent = EventManager.RegisterRoutedEvent(
            "Updated",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(CustomAnimationSelectionBox));

        /// <summary>
        /// Defaults to the text of CustomAnimationTypes.None, so an unset box parses to None.
        /// </summary>
        public static readonly DependencyProperty DefinitionProperty =
            DependencyProperty.Register("Definition", typeof(string), typeof(CustomAnimationSelectionBox),
                new PropertyMetadata(CustomAnimationTypes.None.ToString(),
                    OnDefinitionPropertyChanged));

        public event RoutedEventHandler Updated
        {
            add { AddHandler(UpdatedEvent, value); }
            remove { RemoveHandler(UpdatedEvent, value); }
        }

        public string Definition
        {
            get => (string) GetValue(DefinitionProperty);
            set => SetValue(DefinitionProperty, value);
        }

        private static void OnDefinitionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomAnimationSelectionBox) d).OnDefinitionChanged((string) e.OldValue, (string) e.NewValue);
        }

        /// <summary>
        /// Assigning the None text re-enters this callback with a non-null value, which then
        /// selects the None entry.
        /// </summary>
        protected virtual void OnDefinitionChanged(string oldValue, string newValue)
        {
            if (newValue == null)
            {
                Definition = CustomAnimationTypes.None.ToString();
            }
            else
            {
                SetSelectedDefinition(newValue);
            }
        }

        protected ComboBox AnimationTypeComboBox { get; set; }

        static CustomAnimationSelectionBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomAnimationSelectionBox),
                new FrameworkPropertyMetadata(typeof(CustomAnimationSelectionBox)));
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            SetSelectedDefinition(Definition);
        }

        /// <summary>
        /// Finds the combo box by its template part name and fills it with the available animation
        /// definitions before attaching the selection handler.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            AnimationTypeComboBox = GetTemplateChild("AnimationTypeComboBox") as ComboBox;
            AnimationTypeComboBox.ItemsSource = CustomAnimationDefinition.GetAnimationDefinitionsList();

            AnimationTypeComboBox.SelectionChanged += OnAnimationTypeComboBoxSelectionChanged;
        }

        private void SetSelectedDefinition(string definition)
        {
            if (AnimationTypeComboBox == null)
            {
                return;
            }

            if (_updating == false)
            {
                _updating = true;
                var definitionValue =
                    CustomAnimationConverter.FromStringRepresentation(definition);
                var items = AnimationTypeComboBox.ItemsSource.Cast<CustomAnimationDefinition>().ToArray();
                // Entries are matched by animation type only, so two strings of the same type
                // select the same entry.
                var item = items.FirstOrDefault(x => x.Type == definitionValue.Type);
                var selectedIndex = items.IndexOf(item);
                AnimationTypeComboBox.SelectedIndex = selectedIndex;
                // For Custom, the parsed animation set is stored on the list's own entry, so
                // serializing that entry later keeps the custom set.
                if (definitionValue.Type == CustomAnimationTypes.Custom)
                {
                    var selectedDefinition = AnimationTypeComboBox.SelectedItem as CustomAnimationDefinition;
                    if (selectedDefinition != null)
                    {
                        selectedDefinition.AnimationSet = definitionValue.AnimationSet;
                    }
                }

                _updating = false;
            }
        }

        /// <summary>
        /// Setting Definition re-enters SetSelectedDefinition, which selects the same type again.
        /// Updated is raised only after Definition holds the new string.
        /// </summary>
        protected virtual void OnAnimationTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updating == false)
            {
                var item = AnimationTypeComboBox.SelectedItem as CustomAnimationDefinition;
                Definition = CustomAnimationConverter.ToStringRepresentation(item);

                RaiseEvent(new RoutedEventArgs(UpdatedEvent));
            }
        }
    }
}
