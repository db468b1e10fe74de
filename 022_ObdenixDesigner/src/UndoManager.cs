using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Obdenix.Common.Core;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.UndoManager.Actions;

namespace Obdenix.Designer;

/// <summary>
/// Manages the <see cref="UndoAction"/>s for the "undo" and "redo" actions.
/// </summary>
class UndoManager
{
    #region Properties

    /// <summary>
    /// The collection of <see cref="UndoAction"/> items for the "undo" action.
    /// </summary>
    public ObservableCollection<UndoAction> UndoActions => CurrentUndoBlock.UndoActions;

    /// <summary>
    /// The collection of <see cref="UndoAction"/> items for the "redo" action.
    /// </summary>
    public ObservableCollection<UndoAction> RedoActions => CurrentUndoBlock.RedoActions;

    /// <summary>
    /// The number of items for the "undo" action.
    /// </summary>
    public int UndoCount => UndoActions.Count;

    /// <summary>
    /// The number of items for the "redo" action.
    /// </summary>
    public int RedoCount => RedoActions.Count;

    /// <summary>
    /// Can undo.
    /// </summary>
    public bool CanUndo => UndoActions.Count > 0;

    /// <summary>
    /// Can redo.
    /// </summary>
    public bool CanRedo => RedoActions.Count > 0;

    /// <summary>
    /// The <see cref="UndoBlock"/> instance that managed the undo and redo actions.
    /// </summary>
    public UndoBlock CurrentUndoBlock { get; private set; }

    /// <summary>
    /// Indicates whether the undo action is in progress.
    /// </summary>
    public bool InUndo
    {
        get => CurrentUndoBlock.InUndo;
        protected set => CurrentUndoBlock.InUndo = value;
    }

    /// <summary>
    /// Indicates whether the redo action is in progress.
    /// </summary>
    public bool InRedo
    {
        get => CurrentUndoBlock.InRedo;
        protected set => CurrentUndoBlock.InRedo = value;
    }

    /// <summary>
    /// Current composite actions.
    /// </summary>
    public IDictionary<Type, CompositeUndoAction> CurrentCompositeActionTypeMap
    {
        get => CurrentUndoBlock.CurrentCompositeActionTypeMap;
        protected set => CurrentUndoBlock.CurrentCompositeActionTypeMap = value;
    }

    /// <summary>
    /// Current model of the root element of the current design.
    /// </summary>
    public RootInfo? CurrentRootModel
    {
        get => CurrentUndoBlock.CurrentRootModel;
        protected set => CurrentUndoBlock.CurrentRootModel = value;
    }

    /// <summary>
    /// Current model of the active selected control of the current design.
    /// </summary>
    public ControlInfo? CurrentControlModel
    {
        get => CurrentUndoBlock.CurrentControlModel;
        protected set => CurrentUndoBlock.CurrentControlModel = value;
    }

    /// <summary>
    /// The window that belongs to the current document.
    /// </summary>
    public Window Window => CurrentUndoBlock.Window;

    #endregion

    #region Public methods

    /// <summary>
    /// Sets current, new <see cref="UndoBlock"/>.
    /// </summary>
    /// <param name="window">
    /// The <see cref="Window"/> instance to be passed into the constructor of <see cref="UndoBlock"/>
    /// for the newly created instance.
    /// </param>
    /// <returns>
    /// Newly created, current <see cref="UndoBlock"/> instance.
    /// </returns>
    public UndoBlock BeginScope(Window window)
    {
        // The first call has no current block to save, so nothing is pushed; later calls stack the
        // outer block so EndScope can restore it.
        if (CurrentUndoBlock != null)
        {
            UndoBlockStack.Push(CurrentUndoBlock);
        }

        return CurrentUndoBlock = new UndoBlock(window);
    }

    /// <summary>
    /// Sets current <see cref="UndoBlock"/> instance last on the <see cref="UndoBlock"/> stack.
    /// </summary>
    /// <returns>
    /// The current <see cref="UndoBlock"/> instance before.
    /// Return null if no <see cref="UndoBlock"/> available.
    /// </returns>
    public UndoBlock? EndScope()
    {
        UndoBlock? rtn = null;
        // The outermost block is never popped, so EndScope returns null when only it remains and
        // the current block stays in place.
        if (UndoBlockStack.Count > 0)
        {
            rtn = CurrentUndoBlock;
            CurrentUndoBlock = UndoBlockStack.Pop();
        }

        return rtn;
    }

    /// <summary>
    /// Create a new document block for managing.
    /// </summary>
    /// <param name="window">The window of current document.</param>
    /// <returns>The created block.</returns>
    public UndoBlock CreateDocumentBlock(Window window)
    {
        // The new block is not made current and is not pushed on the scope stack;
        // SwitchActiveDocumentBlock selects it later.
        return new UndoBlock(window);
    }

    /// <summary>
    /// Switches the block for managing undo/redo.
    /// </summary>
    /// <param name="block">The block to set as current.</param>
    public void SwitchActiveDocumentBlock(UndoBlock? block)
    {
        // A null block is ignored, so the previously active block stays current.
        if (block != null)
        {
            CurrentUndoBlock = block;
        }
    }

    /// <summary>
    /// Adds the specified action to the "undo" list.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="directAdd">
    /// If true the action will be added directly to the undo actions list
    /// without checking for <see cref="GeneralCompositeAction"/>.
    /// </param>
    public void Add(UndoAction action, bool directAdd = false)
    {
        action.ThrowIfNull(nameof(action));
        // Changes raised while an undo or redo is replaying must not be recorded again, or the
        // history would grow with its own replays.
        if (InUndo || InRedo)
            return;

        var generalCompositeActionType = typeof(GeneralCompositeAction);
        // While a general composite scope is open, actions are collected into it instead of the
        // undo list; directAdd bypasses this so the finished composite itself can be stored.
        if (!directAdd
            && CurrentCompositeActionTypeMap != null
            && CurrentCompositeActionTypeMap.ContainsKey(generalCompositeActionType))
        {
            CurrentCompositeActionTypeMap[generalCompositeActionType]?.Add(action);
            return;
        }

        // A disabled block silently drops the action and leaves the redo list untouched.
        if (CurrentUndoBlock.IsEnabled())
        {
            // Index 0 is the top of the history, so Undo and Redo always work from the front of
            // each list.
            UndoActions.Insert(0, action);
            // Any new edit invalidates the redo branch.
            RedoActions.Clear();
        }
    }

    /// <summary>
    /// Adds the specific action to the specific composite action if available.
    /// </summary>
    /// <typeparam name="T">The type of the composite action.</typeparam>
    /// <param name="action">The action to add.</param>
    public void Add<T>(UndoAction action) where T : CompositeUndoAction
    {
        action.ThrowIfNull(nameof(action));
        var key = typeof(T);
        CompositeUndoAction? selectedCompositeUndoAction = null;
        if (CurrentCompositeActionTypeMap != null && CurrentCompositeActionTypeMap.ContainsKey(key))
        {
            selectedCompositeUndoAction = CurrentCompositeActionTypeMap[key];
        }

        // Without an open composite of type T, the action falls back to the normal path, which may
        // still route it into an open general composite.
        if (selectedCompositeUndoAction != null)
        {
            selectedCompositeUndoAction.Add(action);
        }
        else
        {
            Add(action);
        }
    }

    /// <summary>
    /// Adds the specified actions to the "undo" list.
    /// </summary>
    /// <param name="actions">The action collection.</param>
    public void Add(IEnumerable<UndoAction> actions)
    {
        foreach (var undoAction in actions)
            Add(undoAction, false);
    }

    /// <summary>
    /// Adds the specified actions to the specified composite action "undo" list.
    /// </summary>
    /// <param name="actions">The action collection.</param>
    public void Add<T>(IEnumerable<UndoAction> actions) where T : CompositeUndoAction
    {
        foreach (var undoAction in actions)
            Add<T>(undoAction);
    }

    /// <summary>
    /// Clears all existing actions for "redo" and "undo".
    /// </summary>
    public void Reset()
    {
        CurrentUndoBlock.Reset();
    }

    /// <summary>
    /// Undoes the top action.
    /// </summary>
    public void Undo()
    {
        if (!CanUndo)
            return;

        InUndo = true;
        // The flag is cleared on dispose, so it resets even if the action throws; in that case the
        // action stays on the undo list.
        using var _ = new DisposableAction(() => InUndo = false);

        var undoAction = UndoActions.First();
        undoAction.Undo();

        UndoActions.RemoveAt(0);
        RedoActions.Insert(0, undoAction);
    }

    /// <summary>
    /// Undoes the top most actions.
    /// </summary>
    public void Undo(int count)
    {
        if (!CanUndo)
            return;

        InUndo = true;
        using var _ = new DisposableAction(() => InUndo = false);

        // The snapshot from ToArray is needed because the loop removes from UndoActions while
        // iterating; a count above UndoCount undoes only what exists.
        foreach (var undoAction in UndoActions.Take(count).ToArray())
        {
            undoAction.Undo();

            // Each action is taken from the front in turn, so the snapshot order matches the index
            // 0 removals.
            UndoActions.RemoveAt(0);
            RedoActions.Insert(0, undoAction);
        }
    }

    /// <summary>
    /// Redoes the top action.
    /// </summary>
    public void Redo()
    {
        if (!CanRedo)
            return;

        InRedo = true;
        using var _ = new DisposableAction(() => InRedo = false);

        var redoAction = RedoActions.First();
        redoAction.Redo();

        RedoActions.RemoveAt(0);
        UndoActions.Insert(0, redoAction);
    }

    /// <summary>
    /// Redoes the top most actions.
    /// </summary>
    public void Redo(int count)
    {
        if (!CanRedo)
            return;

        InRedo = true;
        using var _ = new DisposableAction(() => InRedo = false);

        // Same snapshot as Undo(int), since RedoActions shrinks inside the loop.
        foreach (var redoAction in RedoActions.Take(count).ToArray())
        {
            redoAction.Redo();

            RedoActions.RemoveAt(0);
            UndoActions.Insert(0, redoAction);
        }
    }

    /// <summary>
    /// Sets the <see cref="CompositeUndoAction"/> for a specific composite action type.
    /// </summary>
    /// <param name="compositeAction">The <see cref="CompositeUndoAction"/> instance.</param>
    /// <remarks>
    /// Passing null will remove the <see cref="CompositeUndoAction"/> instance from the dictionary.
    /// </remarks>
    public void SetCompositeAction<T>(CompositeUndoAction? compositeAction) where T : CompositeUndoAction
    {
        var key = typeof(T);
        if (compositeAction == null)
        {
            if (CurrentCompositeActionTypeMap != null && CurrentCompositeActionTypeMap.ContainsKey(key))
            {
                CurrentCompositeActionTypeMap.Remove(key);
            }
        }
        else
        {
            // The map is created lazily on the first composite set, so readers must allow it to be
            // null.
            if (CurrentCompositeActionTypeMap == null)
            {
                CurrentCompositeActionTypeMap = new Dictionary<Type, CompositeUndoAction>();
            }

            if (CurrentCompositeActionTypeMap.ContainsKey(key))
            {
                CurrentCompositeActionTypeMap[key] = compositeAction;
            }
            else
            {
                CurrentCompositeActionTypeMap.Add(key, compositeAction);
            }
        }
    }

    /// <summary>
    /// Sets the model of the root element for the undo manager to monitor.
    /// </summary>
    /// <param name="model">The model.</param>
    public void SetRootModel(RootInfo? model)
    {
        // The handler is detached from the previous model first, so a model that is set again does
        // not record each change twice.
        if (CurrentRootModel != null)
        {
            CurrentRootModel.DesignPropertyChanged -= OnRootDesignPropertyChanged;
        }
        CurrentRootModel = model;
        if (model != null)
        {
            model.DesignPropertyChanged += OnRootDesignPropertyChanged;
        }
    }

    /// <summary>
    /// Sets the model of the selected control for the undo manager to monitor.
    /// </summary>
    /// <param name="model">The model.</param>
    public void SetControlModel(ControlInfo? model)
    {
        // The padding handler is detached too; padding changes are recorded under the control as
        // "Padding.<name>".
        if (CurrentControlModel != null)
        {
            CurrentControlModel.DesignPropertyChanged -= OnControlDesignPropertyChanged;
            if (CurrentControlModel.Padding != null)
            {
                CurrentControlModel.Padding.DesignPropertyChanged -= OnControlPaddingDesignPropertyChanged;
            }
        }

        CurrentControlModel = model;
        if (model != null)
        {
            model.DesignPropertyChanged += OnControlDesignPropertyChanged;
            if (model.Padding != null)
            {
                model.Padding.DesignPropertyChanged += OnControlPaddingDesignPropertyChanged;
            }
        }
    }

    /// <summary>
    /// Adds a property "undo" action to the manager.
    /// </summary>
    /// <typeparam name="T">Control type</typeparam>
    /// <param name="infoObject">The infoObject.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <param name="oldValue">The old value of the property.</param>
    /// <param name="newValue">The new value of the property.</param>
    public void AddPropertyUndoAction<T>(T infoObject, string propertyName, object oldValue, object? newValue)
        where T : InfoObject
    {
        if (InUndo || InRedo)
            return;

        // Geometry properties are skipped while UndoPropertySpecials is set in ObjectContext, so
        // those changes are recorded by other means instead of once per property.
        if (propertyName is "Top" or "Left" or "Width" or "Height" or "Margin")
        {
            var undoPropertySpecials = ObjectContext
                .Get<bool>(ObjectContextID.UndoPropertySpecials, false);
            if (undoPropertySpecials)
            {
                return;
            }
        }

        if (propertyName is "Background" or "BorderBrush" or "Fill" or "ActiveCell" or "ActiveRow") // Needed if background is empty (transparent)
        {
            // A null to transparent white change is only the initial default appearing, not a user
            // edit.
            if (oldValue == null && newValue?.ToString() == "#00FFFFFF")
            {
                return;
            }
        }

        if (propertyName is "GroupNumber")
        {
            return;
        }

        var screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;
        UndoAction? action = null;

        if (infoObject is ControlInfo changedControl)
        {
            action = new UpdatedControlPropertyAction(screenIndex, changedControl, propertyName, oldValue, newValue);
            var instance = ComponentHelper.GetInstanceForControl(changedControl);
            if (instance != null)
            {
                // Editing a master instance propagates the value to the other instances; the
                // control change and the propagation are then grouped so one undo reverts both.
                if (ComponentHelper.IsMasterInstance(instance))
                {
                    var oldPropertyValues =
                        ComponentHelper.ApplyPropertyToMaster(instance, changedControl.ID, propertyName, oldValue, newValue);
                    if (oldPropertyValues != null && oldPropertyValues.Count > 0)
                    {
                        var comDef = ComponentHelper.GetDefinition(instance);
                        var propPropAction = new ComponentPropertyPropagationAction(
                            comDef?.Name ?? "Component",
                            propertyName,
                            newValue,
                            oldPropertyValues);

                        action = new GeneralCompositeAction(screenIndex, "Component property change")
                        {
                            action, propPropAction
                        };
                    }
                }
                else
                {
                    // On a non-master instance, the edit is marked as a local override, so later
                    // master changes do not overwrite it.
                    if (propertyName == "Margin")
                    {
                        ComponentHelper.CheckAndMarkRelativePositionOverride(instance, changedControl.ID);
                    }
                    else if (!ComponentHelper.IsPropertyOverridden(instance, changedControl.ID, propertyName))
                    {
                        ComponentHelper.MarkPropertyAsOverridden(instance, changedControl.ID, propertyName);
                    }
                }
            }
        }
        else if (infoObject is RootInfo changedRoot)
        {
            action = new UpdatedRootPropertyAction(screenIndex, changedRoot, propertyName, oldValue, newValue);
        }

        if (action != null)
        {
            // When a multi-control collector is active in ObjectContext, the action joins it
            // instead of the history.
            var collectingAction = ObjectContext
                .Get<UpdatedMultipleControlPropertyAction?>(ObjectContextID.UndoCollectCPActions, null);
            if (collectingAction == null)
            {
                Add(action);
            }
            else
            {
                collectingAction.Add(action);
            }
        }
    }

    /// <summary>
    /// Adds an "undo" action for changing the visibility of a group.
    /// </summary>
    /// <param name="group">The group that is affected by this change.</param>
    public void AddSetGroupVisibilityUndoAction(ControlGroupInfo group)
    {
        if (InUndo || InRedo)
            return;

        var screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;
        var groupName = group.Name;
        var oldVisibility = group.Visibility;
        // The current visibility is captured before the change is applied, so undo can restore it.
        var action = new SetGroupVisibilityAction(screenIndex, group.ID, groupName, oldVisibility);

        if (action != null)
        {
            var collectingAction = ObjectContext
                .Get<UpdatedMultipleControlPropertyAction?>(ObjectContextID.UndoCollectCPActions, null);
            if (collectingAction == null)
            {
                Add(action);
            }
            else
            {
                collectingAction.Add(action);
            }
        }
    }

    /// <summary>
    /// Adds an "undo" action for changing the fixed flag of a group.
    /// </summary>
    /// <param name="group">The group that is affected by this change.</param>
    public void AddSetGroupFixedUndoAction(ControlGroupInfo group)
    {
        if (InUndo || InRedo)
            return;

        var screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;
        var groupName = group.Name;
        var oldFixed = group.Fixed;
        // The current fixed flag is captured before the change is applied, so undo can restore it.
        var action = new SetGroupFixedAction(screenIndex, group.ID, groupName, oldFixed);

        if (action != null)
        {
            var collectingAction = ObjectContext
                .Get<UpdatedMultipleControlPropertyAction?>(ObjectContextID.UndoCollectCPActions, null);
            if (collectingAction == null)
            {
                Add(action);
            }
            else
            {
                collectingAction.Add(action);
            }
        }
    }

    /// <summary>
    /// Dispose the returned object to close the scope; every action added until then is undone as
    /// one entry.
    /// </summary>
    public IDisposable BeginScopeWithGeneralCompositeAction(int screenIndex, string title, bool reverse = false)
    {
        return BeginScopeWithCompositeActionOfType<GeneralCompositeAction>(screenIndex, title, reverse);
    }

    public IDisposable BeginScopeWithCompositeActionOfType<T>(int screenIndex, string title, bool reverse = false)
        where T : CompositeUndoAction
    {
        // Scopes of the same composite type cannot nest; a second one throws instead of replacing
        // the collector.
        if (CurrentCompositeActionTypeMap != null && CurrentCompositeActionTypeMap.ContainsKey(typeof(T)))
        {
            throw new InvalidOperationException("The CurrentCompositeAction of type '"
                                                + typeof(T).Name
                                                + "' is already set by the UndoManager.");
        }

        // T must have an (int, string, bool) constructor, which is located by reflection.
        var action = TypeHelper.CreateInstance<T>
        (
            new[] { typeof(int), typeof(string), typeof(bool) },
            new object[] { screenIndex, title, reverse }
        );
        if (action == null)
        {
            throw new Obdenix.Common.Exceptions.MessageException(
                $"The composite action of type '{typeof(T).Name}' could not be created.") { ShowMessageOnly = true };
        }
        SetCompositeAction<T>(action);

        return new DisposableAction(() => { EndScopeWithCompositeActionOfType<T>(); });
    }

    public void EndScopeWithCompositeActionOfType<T>() where T : CompositeUndoAction
    {
        var type = typeof(T);

        CompositeUndoAction? selectedCompositeUndoAction = null;
        if (CurrentCompositeActionTypeMap != null && CurrentCompositeActionTypeMap.ContainsKey(type))
        {
            selectedCompositeUndoAction = CurrentCompositeActionTypeMap[type];
        }

        // The collector is removed before its composite is added, because otherwise the composite
        // would be routed into itself; directAdd skips that check as well.
        SetCompositeAction<T>(null);
        // An empty scope leaves no entry in the history.
        if (selectedCompositeUndoAction != null && selectedCompositeUndoAction.ActionCount > 0)
        {
            Add(selectedCompositeUndoAction, true);
        }
    }

    #endregion

    #region Helper methods

    private void OnRootDesignPropertyChanged(object? sender, DesignPropertyChangedEventArgs e)
    {
        // Only ScreenInfo senders pass through the cast; any other sender becomes null.
        AddPropertyUndoAction(sender as ScreenInfo, e.PropertyName, e.OldValue, e.NewValue);
    }

    private void OnControlDesignPropertyChanged(object? sender, DesignPropertyChangedEventArgs e)
    {
        var undoPropertySpecials = ObjectContext
            .Get<bool>(ObjectContextID.UndoPropertySpecials, false);
        if (!undoPropertySpecials)
        {
            AddPropertyUndoAction(sender as ControlInfo, e.PropertyName, e.OldValue, e.NewValue);
        }
    }

    private void OnControlPaddingDesignPropertyChanged(object? sender, DesignPropertyChangedEventArgs e)
    {
        if (CurrentControlModel != null)
        {
            // The padding sender is ignored, and the change is recorded against the selected
            // control.
            AddPropertyUndoAction(CurrentControlModel, "Padding." + e.PropertyName, e.OldValue, e.NewValue);
        }
    }

    #endregion

    #region Data

    /// <summary>
    /// Stack with the previous <see cref="UndoBlock"/> instances.
    /// </summary>
    protected Stack<UndoBlock> UndoBlockStack { get; } = new();

    #endregion
}
