/*
 * Presents one screen to scripts as an object whose members include its named controls. The
 * constructor walks the screen's top-level controls, the controls inside each tile of a
 * LiveTileBoxInfo, and those in each TileInfo template. AddControlMember turns each named control
 * into a mock chosen through the AssociatedMockAttribute on its type and registers it both in
 * ControlMocks and as a dynamic member. AddControl creates a new model control, registers it the
 * same way and appends it to the screen. GetControl, Exists and the pairs metamethods all read
 * ControlMocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MoonSharp.Interpreter;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Syncfusion.Windows.Shared;
using ContainerControlMock = Obdenix.Designer.Scripting.Mocks.ContainerControlMock;

namespace Obdenix.Designer.Scripting
{
    internal class ScreenUserData : DynamicUserData<DataModels.ScreenInfo>, IControlProvider
    {
        /// <summary>
        /// Keyed by control name with the default case-sensitive comparer, while Exists compares
        /// names ignoring case.
        /// </summary>
        protected Dictionary<string, FrameworkElementMock> ControlMocks { get; } = new Dictionary<string, FrameworkElementMock>();
        /// <summary>
        /// Holds the screen passed to the base, set once in the constructor and used by Groups and
        /// AddControl.
        /// </summary>
        protected DataModels.ScreenInfo Screen { get; set; }

        /// <summary>
        /// Set after construction by ScreenListUserData. When it has columns,
        /// GetCurrentViewControlItem builds its item from them.
        /// </summary>
        public DataModels.ListElementColumnInfoCollection ViewItemColumns { get; set; }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public int NamedControlCount => ControlMocks?.Count ?? 0;

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public DynValue Background
        {
            // Creates a new user data wrapper around Value.Background on each read.
            get => UserData.Create(Value.Background);
            set
            {
                // Anything other than user data wrapping a SolidColorBrushMock, including nil or a
                // plain string, raises ArgumentException.
                if (value == null || value.Type != DataType.UserData || value.UserData == null || value.UserData.Object is not Mocks.SolidColorBrushMock)
                {
                    throw new ArgumentException("Screen background must be of type SolidColorBrush.");
                }
            }
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public DynValue Groups => UserData.Create(new GroupListUserData(Screen.Groups));

        public ScreenUserData(DataModels.ScreenInfo screen) : base(screen)
        {
            // Guards against a null screen before the loops below dereference screen.Controls.
            Screen = screen.GetOrThrowIfNull(nameof(screen));

            // Unnamed controls are skipped, because the name serves as both the dictionary key and
            // the script member name.
            foreach (var control in screen.Controls.Where(c => !c.Name.IsNullOrEmpty()))
            {
                AddControlMember(control);
            }

            // Controls nested in live tile boxes become screen members too, so names are unique
            // across the whole screen rather than per tile. When names repeat, the first control
            // seen keeps the name.
            var livetileBoxes = screen.Controls.OfType<DataModels.LiveTileBoxInfo>();
            foreach (var livetileBox in livetileBoxes)
            {
                foreach (var t in livetileBox.Tiles)
                {
                    foreach (var control in t.Controls.Where(c => !c.Name.IsNullOrEmpty()))
                    {
                        AddControlMember(control);
                    }
                }
            }

            // A TileInfo contributes the named controls of its Template, not its own children.
            var tiles = screen.Controls.OfType<TileInfo>();
            foreach (var tile in tiles)
            {
                foreach (var control in tile.Template.Controls.Where(c => !c.Name.IsNullOrEmpty()))
                {
                    AddControlMember(control);
                }
            }
        }

        public FrameworkElementMock GetControl(string name)
        {
            // Returns null for an unknown name, and the match here is case-sensitive.
            return this.ControlMocks.TryGetValue(name, out var controlMock) ? controlMock : null;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public object GetCurrentViewControl(object element)
        {
            return new ContainerControlMock();
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public object GetCurrentViewControlItem(object element)
        {
            // With columns, the item is an ObjectElementInfo holding one property per column; for
            // example, columns Name and Price give an item with those two properties. Without
            // columns, a PropertyCollectionPassThroughUserData is returned instead.
            if (ViewItemColumns != null && ViewItemColumns.Count > 0)
            {
                var itemElement = new DataModels.ObjectElementInfo();
                foreach (var column in ViewItemColumns)
                {
                    itemElement.Properties.Add(column.CreateProperty());
                }

                return new ObjectElementUserData(itemElement, false);
            }
            return new PropertyCollectionPassThroughUserData();
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public int GetCurrentViewControlIndex(object element)
        {
            return 0;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool Exists(string name)
        {
            // Ignores case, so Exists("button1") is true when a control named Button1 is
            // registered.
            return this.ControlMocks.Keys.Any(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool Animate(string name)
        {
            return true;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool Animate(string name, string definition)
        {
            return true;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public FrameworkElementMock CreateControl(ControlTypesMock type, double left, double top, double width, double height)
        {
            // Only Image, TextBlock and Rectangle are handled. The returned mock is not added to
            // the screen or to ControlMocks.
            if (type == ControlTypesMock.Image)
            {
                return new Mocks.ImageMock();
            } 
            
            if (type == ControlTypesMock.TextBlock)
            {
                return new Mocks.TextBlockMock();
            }
            
            if (type == ControlTypesMock.Rectangle)
            {
                return new Mocks.RectangleMock();
            }
            
            throw new NotImplementedException($"Control type '{type.ToString()}' is not implemented yet.");
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void AddControl(ControlTypesMock type, string name, double left, double top, double width, double height)
        {
            // An invalid name throws before the existence check and before any control is created.
            name.IsValidName().ThrowIf(false, "Control name is not valid.");

            // Because Exists ignores case, adding "label" when "Label" exists returns without
            // change, which keeps names unique regardless of case.
            if (Exists(name))
            {
                return;
            }

            // Maps the requested type to a new model control. Any other type throws before the
            // screen is touched.
            DataModels.ControlInfo control = null;
            if (type == ControlTypesMock.Image)
            {
                control = new DataModels.ImageInfo();
            }
            else if (type == ControlTypesMock.TextBlock)
            {
                control = new DataModels.TextBlockInfo();
            }
            else if (type == ControlTypesMock.Rectangle)
            {
                control = new DataModels.RectangleInfo();
            }
            else
            {
                throw new NotImplementedException($"Control type '{type.ToString()}' is not implemented yet.");
            }
            
            control.Name = name;
            // The control only becomes a script member if its model type carries an
            // AssociatedMockAttribute. It is appended to Screen.Controls either way.
            AddControlMember(control);
            Screen.Controls.Add(control);
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Remove(string name)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, Closure closure)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, Closure closure1, Closure closure2)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void ShowDialog(string title, string content, string button1, string button2, string button3, Closure closure1, Closure closure2, Closure closure3)
        {
        }

        /// <summary>
        /// Both pairs and ipairs yield (name, control) tuples in dictionary order, so ipairs also
        /// receives string keys rather than 1-based positions.
        /// </summary>
        [MoonSharpUserDataMetamethod("__pairs")]
        [MoonSharpUserDataMetamethod("__ipairs")]
        public IEnumerator Pairs()
        {
            foreach (var controlMockKeyVal in ControlMocks)
            {
                yield return DynValue.NewTuple(DynValue.NewString(controlMockKeyVal.Key), UserData.Create(controlMockKeyVal.Value));
            }
        }

        private void AddControlMember(ControlInfo control)
        {
            // Duplicate names are ignored, so the first control registered under a name keeps it.
            if (!ControlMocks.ContainsKey(control.Name))
            {
                var controlType = control.GetType();
                // Only successful lookups are cached, so a type without the attribute is searched
                // by reflection again each time.
                if (!_controlMockMap.TryGetValue(controlType, out var mockType))
                {
                    // Attributes inherited from base types count because inherit is true. When
                    // several attributes are present, the first one is used.
                    mockType = control.GetType().GetCustomAttributes(typeof(AssociatedMockAttribute), true).Cast<AssociatedMockAttribute>().FirstOrDefault()?.MockType;
                    if (mockType != null)
                    {
                        _controlMockMap.Add(controlType,mockType);
                    }
                }

                if (mockType != null)
                {
                    // The as cast yields null for a mock type that does not derive from
                    // FrameworkElementMock, and such a control is then skipped.
                    var controlMock = Activator.CreateInstance(mockType) as FrameworkElementMock;
                    if (controlMock != null)
                    {
                        // A live tile box becomes a container whose ItemsCount equals its tile
                        // count, so three tiles give ItemsCount 3.
                        if (control is DataModels.LiveTileBoxInfo liveTileBox)
                        {
                            if (controlMock is ContainerControlMock containerControlMock)
                            {
                                containerControlMock.ItemsCount = liveTileBox.Tiles.Count;
                                containerControlMock.AddChildControls(control);
                            }
                        }
                        else
                        {
                            // Only TileView2Info and ListView2Info supply a data source. For other
                            // controls, source stays empty and no binding is resolved.
                            var source = string.Empty;
                            if (control is DataModels.TileView2Info tv)
                            {
                                source = tv.Source;
                            }
                            else if (control is DataModels.ListView2Info lv)
                            {
                                source = lv.Source;
                            }
                            if (!String.IsNullOrEmpty(source))
                            {
                                // The container's item count and columns come from the
                                // ListElementInfo that the resolved binding points at.
                                var binding = BindingHelper.GetBinding(source);
                                if (binding != null)
                                {
                                    if (controlMock is ContainerControlMock containerControlMock)
                                    {
                                        var list = binding.Source as DataModels.ListElementInfo;
                                        containerControlMock.ItemsCount = list.Items.Count;
                                        containerControlMock.Columns = list.Columns;
                                        containerControlMock.AddChildControls(control);
                                    }
                                }
                            }
                        }

                        // The mock and the dynamic member are registered under the same control
                        // name, so a script can write screen.Name to reach the mock described by
                        // ControlDescriptor.
                        this.ControlMocks.Add(control.Name, controlMock);
                        this.AddMember(control.Name, new ControlDescriptor(control.Name, mockType));
                    }
                }
            }

        }
        /// <summary>
        /// Static, so every ScreenUserData shares it. It maps a control model type to its mock
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, Type> _controlMockMap = new Dictionary<Type, Type>();
    }
}
