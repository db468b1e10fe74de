/*
 * Tracks the ordered collection of open script tabs and which one is active. Opening a script
 * first looks for a tab whose state matches it and activates that tab; otherwise it appends a new
 * tab. Every change of the active tab goes through the ActiveTab setter, which moves the IsActive
 * flag from the old tab to the new one and raises ActiveTabChanged. Closing the active tab hands
 * activation to the tab now at the same position, or to the last tab.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Obdenix.Designer
{
    internal class ScriptTabIdentifier
    {
        public string ScriptName { get; set; }
        public string ScriptTypeName { get; set; }
        public string ContextName { get; set; }
        public string ContextId { get; set; }
        public string ScreenName { get; set; }
    }

    internal class ScriptTabManager
    {
        public ObservableCollection<ScriptTabState> OpenTabs { get; } = new ObservableCollection<ScriptTabState>();

        private ScriptTabState _activeTab;
        public ScriptTabState ActiveTab
        {
            get => _activeTab;
            private set
            {
                // Reassigning the tab that is already active does nothing, so ActiveTabChanged
                // fires only on a real change.
                if (_activeTab == value)
                    return;

                if (_activeTab != null)
                    _activeTab.IsActive = false;

                _activeTab = value;

                if (_activeTab != null)
                    _activeTab.IsActive = true;

                ActiveTabChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ActiveTabChanged;

        /// <summary>
        /// Only Item3, the script, identifies the tab. For a tab that already exists, the screen
        /// and context passed in are ignored and the tab keeps its stored data.
        /// </summary>
        public ScriptTabState OpenOrActivateTab((ScreenInfo, object, ScriptInfo) scriptData)
        {
            var existing = FindTab(scriptData.Item3);
            if (existing != null)
            {
                ActiveTab = existing;
                return existing;
            }

            var newTab = new ScriptTabState(scriptData);
            OpenTabs.Add(newTab);
            ActiveTab = newTab;
            return newTab;
        }

        public ScriptTabState FindTab(ScriptInfo scriptInfo)
        {
            return OpenTabs.FirstOrDefault(t => t.MatchesScript(scriptInfo));
        }

        public bool CloseTab(ScriptTabState tab)
        {
            int index = OpenTabs.IndexOf(tab);
            if (index < 0)
                return false;

            bool wasActive = ReferenceEquals(tab, ActiveTab);
            OpenTabs.RemoveAt(index);

            if (wasActive && OpenTabs.Count > 0)
            {
                // Example: closing active B in [A, B, C] leaves [A, C] and activates C at index 1;
                // closing active C activates B, since min(2, 1) is 1. Closing a tab that is not
                // active leaves ActiveTab unchanged.
                int newIndex = Math.Min(index, OpenTabs.Count - 1);
                ActiveTab = OpenTabs[newIndex];
            }
            else if (OpenTabs.Count == 0)
            {
                ActiveTab = null;
            }

            return true;
        }

        public void RemoveTabForDeletedScript(ScriptInfo scriptInfo)
        {
            var tab = FindTab(scriptInfo);
            if (tab != null)
                CloseTab(tab);
        }

        /// <summary>
        /// Directly sets the active tab without capturing the previous tab's editor state.
        /// </summary>
        public void SetActiveTabDirect(ScriptTabState tab)
        {
            ActiveTab = tab;
        }

        public bool AnyUnsavedChanges()
        {
            return OpenTabs.Any(t => t.IsModified);
        }
    }
}
