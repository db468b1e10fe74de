using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.UI.Dialogs
{
    public partial class AIExampleDialog : Window
    {
        /// <summary>
        /// Never reassigned, but the list is not copied, so callers must not empty it while the
        /// dialog is open.
        /// </summary>
        private readonly IReadOnlyList<ExampleItem> _examples;
        private int _index;

        public sealed class ExampleItem
        {
            public int Number { get; set; }
            public string Prompt { get; set; }
            public ImageSource Image { get; set; }
        }

        /// <summary>
        /// Throws when the list is empty; the constructor also needs at least one example.
        /// </summary>
        public ExampleItem CurrentExample => _examples[_index];

        public AIExampleDialog(IReadOnlyList<ExampleItem> examples)
        {
            InitializeComponent();

            // Size to at most 85% of the working area, so the window never overflows a small
            // display; it stays the XAML design size (1060x900) when there is room.
            var area = SystemParameters.WorkArea;
            Width = Math.Min(1060, area.Width * 0.85);
            Height = Math.Min(900, area.Height * 0.85);

            _examples = examples;
            // start on a random example so repeat openings show different ones
            _index = Random.Shared.Next(examples.Count);
            Render();
        }

        private void Render()
        {
            PromptText.Text = CurrentExample.Prompt;
            OutcomeImage.Source = CurrentExample.Image;
        }

        private void OnShowNextClick(object sender, RoutedEventArgs e)
        {
            // With one example the loop below could never find a different index and would spin
            // forever.
            if (_examples.Count <= 1) return;

            // advance to a different example
            int next;
            do { next = Random.Shared.Next(_examples.Count); }
            while (next == _index);
            _index = next;
            Render();
        }

        private void OnCopyPromptClick(object sender, RoutedEventArgs e)
        {
            // The clipboard can be held by another process and throw; a failed copy is silently
            // ignored.
            try { Clipboard.SetText(CurrentExample.Prompt); } catch { }
        }

        private void OnOpenProjectClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the window; ShowDialog then returns true for the
            // caller to open CurrentExample.
            DialogResult = true;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnHeaderDrag(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
