using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Wraps a screen's root Grid. Each named descendant becomes a script member keyed by its Name,
    /// so scripts can write screen.SomeName.
    /// </summary>
    internal class ScreenUserData : DynamicUserData<Grid>, IControlProvider
    {
        private DynValue _groups;

        protected Dictionary<string, FrameworkElement> Controls { get; } = new Dictionary<string, FrameworkElement>();

        protected int ScreenIndex { get; }

        [MoonSharpVisible(true)]
        public int NamedControlCount => Controls?.Count ?? 0;

        [MoonSharpVisible(true)]
        public DynValue Background
        {
            get
            {
                var background = DynValue.Nil;
                DispatcherHelper.Run(() =>
                {
                    background = Value.Background == null ? DynValue.Nil : UserData.Create(Value.Background);
                });
                return background;
            }
            set
            {
                if (value == null || value.Type != DataType.UserData || value.UserData == null ||
                    !(value.UserData.Object is SolidColorBrush))
                {
                    throw new ArgumentException($"Screen background must be of type {nameof(SolidColorBrush)}.");
                }

                DispatcherHelper.Run(() => Value.Background = value.UserData.Object as SolidColorBrush);
            }
        }

        [MoonSharpVisible(true)]
        public DynValue Groups => _groups ?? (_groups = UserData.Create(new GroupListUserData(Value, ScreenIndex)));
        

        /// <summary>
        /// <see cref="ScreenUserData"/> initializer.
        /// </summary>
        /// <param name="layoutRoot">The inner object as value of this <see langword="DynamicUserData"/>.</param>
        /// <param name="screenIndex">The index of the associated screen.</param>
        public ScreenUserData(Grid layoutRoot, int screenIndex)
            : base(layoutRoot)
        {
            ScreenIndex = screenIndex;
            
            if (layoutRoot != null)
            {
                // Children are cast to FrameworkElement, so a root child of any other UIElement
                // type throws here.
                foreach (var rootChild in Value.Children.Cast<FrameworkElement>())
                {
                    foreach (var namedChild in rootChild.GetNamedChildren())
                        AddControlMember(namedChild);
                }
            }
        }

        public FrameworkElement GetControl(string name)
        {
            // This lookup is case-sensitive, unlike Exists and Remove, which ignore case.
            return Controls.TryGetValue(name, out var control) ? control : null;
        }

        [MoonSharpVisible(true)]
        public object GetCurrentViewControl(object element)
        {
            ObdenixItemsControlUserData itemsControlUserData = null;

            // The visual tree may only be touched on the UI thread. The result is captured into a
            // local, which relies on DispatcherHelper.Run completing before it returns.
            DispatcherHelper.Run(() =>
            {
                if (element is DependencyObject treeElement)
                {
                    var itemsControl = treeElement.GetParent<ObdenixItemsControl>();

                    if (itemsControl != null)
                        itemsControlUserData = new ObdenixItemsControlUserData(itemsControl);
                }
            });

            return itemsControlUserData;
        }

        [MoonSharpVisible(true)]
        public object GetCurrentViewControlItem(object element)
        {
            ObjectElementUserData userData = null;

            DispatcherHelper.Run(() =>
            {
                if (element is DependencyObject treeElement)
                {
                    var itemsControl = treeElement.GetParent<ObdenixItemsControl>();

                    if (itemsControl != null)
                    {
                        var objectElement = itemsControl.GetObjectElement(element);

                        if (objectElement != null)
                            userData = new ObjectElementUserData(objectElement);
                    }
                }
            });

            return userData;
        }

        [MoonSharpVisible(true)]
        public int GetCurrentViewControlIndex(object element)
        {
            // Stays -1 when the element is not inside a ObdenixItemsControl.
            var index = -1;

            DispatcherHelper.Run(() =>
            {
                if (element is DependencyObject treeElement)
                {
                    var itemsControl = treeElement.GetParent<ObdenixItemsControl>();

                    if (itemsControl != null)
                        index = itemsControl.GetIndexFromElement(element);
                }
            });


            return index;
        }

        /// <summary>
        /// Checks whether a screen control is available with the given name.
        /// </summary>
        /// <param name="name">The name of the control to check.</param>
        [MoonSharpVisible(true)]
        public bool Exists(string name)
        {
            // Case-insensitive, so AddControl refuses a name that differs from an existing one
            // only by case.
            return Controls.Keys.Any(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Triggers animations of a screen control based on given animation definitions specified in the control specific backup data.
        /// </summary>
        /// <param name="name">The name of the screen control.</param>
        /// <returns>Returns true when an animation is triggered successfully; otherwise false.</returns>
        [MoonSharpVisible(true)]
        public bool Animate(string name)
        {
            var element = GetControl(name);

            if (element == null)
                return false;

            element.Animate();

            return true;
        }

        [MoonSharpVisible(true)]
        public bool Animate(string name, string definition)
        {
            var element = GetControl(name);

            if (element == null)
                return false;

            element.Animate(definition);

            return true;
        }

        /// <summary>
        /// Creates an instance of the specified control type at the given parameters.
        /// </summary>
        /// <param name="type">The type of the control.</param>
        /// <param name="left">The left margin of the control.</param>
        /// <param name="top">The top margin of the control.</param>
        /// <param name="width">The width of the control.</param>
        /// <param name="height">The height of the control.</param>
        /// <returns>Returns the instance of the created control.</returns>
        /// <exception cref="NotImplementedException">Throws if the given control type is not supported.</exception>
        [MoonSharpVisible(true)]
        public FrameworkElement CreateControl(ControlTypes type, double left, double top, double width, double height)
        {
            FrameworkElement control = null;

            if (Value != null && !Value.CheckAccess())
            {
                DispatcherHelper.Run(() => control = CreateControl(type, left, top, width, height));
                return control;
            }

            switch (type)
            {
                case ControlTypes.Image:
                    control = new Image();

                    break;

                case ControlTypes.TextBlock:
                    control = new ObdenixTextBlock();

                    break;

                case ControlTypes.Rectangle:
                    control = new Border
                    {
                        Background = new SolidColorBrush(Colors.AliceBlue)
                    };

                    break;

                default:
                    throw new NotImplementedException($"Control type '{type}' is not implemented yet.");
            }

            // Negative sizes fall back to 100. Zero is kept as given.
            control.Width = width < 0 ? 100 : width;
            control.Height = height < 0 ? 100 : height;
            // Positioning is done through the top-left margin inside the Grid, which is why the
            // alignments are set to Top and Left.
            control.Margin = new Thickness(left, top, 0, 0);

            // New controls start Collapsed, so the script has to make them visible explicitly.
            control.Visibility = Visibility.Collapsed;
            control.VerticalAlignment = VerticalAlignment.Top;
            control.HorizontalAlignment = HorizontalAlignment.Left;

            return control;
        }

        /// <summary>
        /// Adds a new screen control with the given parameter.
        /// </summary>
        /// <param name="type">The control type of the control to add.</param>
        /// <param name="name">The name of the given control. This name can be used to address the control in the scripting environment.</param>
        /// <param name="left">The left margin of the control.</param>
        /// <param name="top">The top margin of the control.</param>
        /// <param name="width">The width of the control.</param>
        /// <param name="height">The height of the control.</param>
        [MoonSharpVisible(true)]
        public void AddControl(ControlTypes type, string name, double left, double top, double width, double height)
        {
            name.IsValidName().ThrowIf(false, "Control name is not valid.");

            // An existing name, ignoring case, makes this a silent no-op and no error is raised.
            if (!Exists(name))
            {
                DispatcherHelper.Run(() =>
                {
                    var control = CreateControl(type, left, top, width, height);
                    control.Name = name;

                    // The member is registered before the child is attached, so the script can
                    // reach it as soon as Run returns.
                    AddControlMember(control);

                    Value.Children.Add(control);
                });
            }
        }

        [MoonSharpVisible(true)]
        public void AddControlToGrid(Panel panel, FrameworkElement element)
        {
            if (panel != null && panel is Panel && element is FrameworkElement)
            {
                DispatcherHelper.Run(() =>
                {
                    panel.Children.Add(element);
                });
            }
        }

        [MoonSharpVisible(true)]
        public int GetGridChildCount(Panel panel)
        {
            if (panel != null && panel is Panel)
            {
                var count = 0;
                DispatcherHelper.Run(() => count = panel.Children.Count);
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Remove an specific screen control by using its name.
        /// </summary>
        /// <param name="name">The name of the control to remove.</param>
        [MoonSharpVisible(true)]
        public void Remove(string name)
        {
            var kvp = Controls.FirstOrDefault(i => i.Key.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (kvp.Key != null)
            {
                // The script member, the lookup entry and the tree child are all removed, so the
                // name can be reused by AddControl.
                RemoveMember(kvp.Key);

                Controls.Remove(kvp.Key);

                DispatcherHelper.Run(() => (kvp.Value.Parent as Panel)?.Children.Remove(kvp.Value));
            }
        }

        /// <summary>
        /// Show a message box window to display a message to the user with an OK button and no response action.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        [MoonSharpVisible(true)]
        public void ShowMessageBox(string title, string content)
        {
            ShowDialog(title, content, "OK", null, null, null);
        }

        /// <summary>
        /// Show a message box window to display a message to the user with optional button to respond.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        /// <param name="closure">A function to be executed when the user chose this option.</param>
        [MoonSharpVisible(true)]
        public void ShowMessageBox(string title, string content, Closure closure)
        {
            ShowDialog(title, content, "OK", null, closure, null);
        }

        /// <summary>
        /// Show a message box window to display a message with to options for the user to respond.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        /// <param name="closure">A function to be executed when the user chose this option.</param>
        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, Closure closure)
        {
            ShowDialog(title, content, "OK", "Cancel", closure, null);
        }

        /// <summary>
        /// Show a message box window to display a message with up to two options for the user to respond.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        /// <param name="button1">The text for the primary button.</param>
        /// <param name="button2">The text for the secondary button.</param>
        /// <param name="closure1">A function to be executed when the user chose the primary option.</param>
        /// <param name="closure2">A function to be executed when the user chose the secondary option.</param>
        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, Closure closure1, Closure closure2)
        {
            DispatcherHelper.Run(() =>
            {
                var dlg = new ContentDialog
                {
                    Owner = RuntimePage.Current,
                    Title = title ?? "Obdenix",
                    Content = content ?? "I love Obdenix",
                };

                if (button1 != null)
                {
                    // A null button text omits that button. An empty text falls back to a default
                    // label.
                    dlg.PrimaryButtonText = button1.IsNotNullOrEmpty() ? button1 : "OK";

                    if (closure1 != null)
                        dlg.PrimaryButtonCommand = new ClosureCommand(closure1);
                }

                if (button2 != null)
                {
                    dlg.SecondaryButtonText = button2.IsNotNullOrEmpty() ? button2 : "Button 2";

                    if (closure2 != null)
                        dlg.SecondaryButtonCommand = new ClosureCommand(closure2);
                }

                dlg.ShowModal();
            });
        }

        /// <summary>
        /// Show a message box window to display a message with two or three options for the user to respond.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        /// <param name="button1">The text for the primary button.</param>
        /// <param name="button2">The text for the secondary button.</param>
        /// <param name="button3">The text for the third button.</param>
        /// <param name="closure1">A function to be executed when the user chose the primary option.</param>
        /// <param name="closure2">A function to be executed when the user chose the first secondary option.</param>
        /// <param name="closure3">A function to be executed when the user chose the second secondary option.</param>
        [MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, string button3,
            Closure closure1, Closure closure2, Closure closure3)
        {
            // Dictionary initializer: duplicate or null button texts throw before any dialog is
            // shown.
            ShowDialog(title, content, new Dictionary<string, Closure>
            {
                { button1, closure1 },
                { button2, closure2 },
                { button3, closure3 },
            });
        }

        /// <summary>
        /// Show a message box window to display a message with two or three options for the user to respond.
        /// </summary>
        /// <param name="title">The title of the message box.</param>
        /// <param name="content">The message box content text.</param>
        /// <param name="buttonMap">Provides the button texts with their associated closure.</param>
        public void ShowDialog(string title, string content, IDictionary<string, Closure> buttonMap)
        {
            DispatcherHelper.Run(() =>
            {
                var dlg = new MessageDialog
                {
                    Owner = RuntimePage.Current,
                    Title = title ?? "Obdenix",
                    Content = content ?? "I love Obdenix",
                };

                var numberOfButtons = 0;

                foreach (var kvp in buttonMap)
                {
                    // Entries with no text or no callback are skipped and not counted. At most
                    // three buttons are added.
                    if (kvp.Key.IsNullOrEmpty() || kvp.Value == null)
                        continue;

                    ++numberOfButtons;

                    if (numberOfButtons > 3)
                        break;
                    
                    dlg.ButtonDefinitions.Add(kvp.Key, new ClosureCommand(kvp.Value));
                }

                // A dialog with no usable buttons is not shown and only a warning is logged.
                if (numberOfButtons > 0)
                    dlg.ShowDialog();
                else
                    Obdenix.Common.Logging.Log.Warning("Buttons are not defined correctly for ShowDialog method.");
            });
        }

        [MoonSharpUserDataMetamethod("__pairs")]
        [MoonSharpUserDataMetamethod("__ipairs")]
        public IEnumerator Pairs()
        {
            // Both pairs and ipairs yield (name, control) tuples in dictionary order, not numeric
            // indices.
            foreach (var control in Controls)
                yield return DynValue.NewTuple(
                    DynValue.NewString(control.Key), 
                    UserData.Create(control.Value));
        }

        private void AddControlMember(FrameworkElement control)
        {
            // The first control with a given Name wins. Later duplicates are not exposed to
            // scripts.
            if (!Controls.ContainsKey(control.Name))
            {
                Controls.Add(control.Name, control);

                AddMember(control.Name, control.ToMemberDescriptor());
            }
        }
    }
}
