/*
 * Compares an old and a new ObdenixJson and produces, per section name, a list of added, deleted
 * and modified entries. The constructor counts controls per screen title and control type up
 * front. The Differences property computes the rest on first access, and CalculateDifferences can
 * also be called directly to recompute. CalculateDifferences walks ObdenixJson properties by
 * reflection, then fills the fixed "Data", "ScreenSize" and "Screens" keys, which replace any
 * reflected entry of the same name. Screens are compared only by how many controls of each type
 * they hold, not by control content.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.DTO.Response.FileManagement;
using Obdenix.HUB.Common.Models;

namespace Obdenix.HUB.BLL.Helpers;

internal class ObdenixJsonDifference
{
    private ObdenixJson _oldJson;
    private ObdenixJson _newJson;

    /// <summary>
    /// Keyed by section name; stays null until CalculateDifferences runs, and the getter uses that
    /// null as its "not computed yet" signal.
    /// </summary>
    private Dictionary<string, List<DifferenceInfo>> _differences;

    /// <summary>
    /// Maps screen title to a map of control type name to the number of controls of that type.
    /// </summary>
    private Dictionary<string, Dictionary<string, int>> _oldScreenControlls;
    private Dictionary<string, Dictionary<string, int>> _newScreenControlls;

    public Dictionary<string, List<DifferenceInfo>> Differences
    {
        get
        {
            if (_differences == null)
                CalculateDifferences();
            return _differences;
        }
    }

    public ObdenixJsonDifference(ObdenixJson oldJson, ObdenixJson newJson)
    {
        _oldJson = oldJson;
        _newJson = newJson;
        FormatScreenSection();
    }

    private void FormatScreenSection()
    {
        _oldScreenControlls = new();
        _newScreenControlls = new();
        foreach (ObdenixScreen oldScreen in _oldJson.Screens)
        {
            // Assignment rather than add, so if two screens share a title, the later screen's
            // counts replace the earlier ones.
            _oldScreenControlls[oldScreen.Title] = new();
            foreach (var oldControl in oldScreen.Controls)
            {
                // Serializing to JObject lets the control type be read whatever the control's
                // runtime type is; a missing ControlTypeName is counted under "unknown".
                JObject item = JObject.FromObject(oldControl);
                // Seeding 0 lets the increment below work on the first occurrence; two Buttons and
                // one Label give {Button: 2, Label: 1}.
                _oldScreenControlls[oldScreen.Title].TryAdd(item?["ControlTypeName"]?.ToString() ?? "unknown", 0);
                _oldScreenControlls[oldScreen.Title][item?["ControlTypeName"]?.ToString() ?? "unknown"]++;
            }
        }

        foreach (ObdenixScreen newScreen in _newJson.Screens)
        {
            _newScreenControlls[newScreen.Title] = new();
            foreach (var newControl in newScreen.Controls)
            {
                JObject item = JObject.FromObject(newControl);
                _newScreenControlls[newScreen.Title].TryAdd(item?["ControlTypeName"]?.ToString() ?? "unknown", 0);
                _newScreenControlls[newScreen.Title][item?["ControlTypeName"]?.ToString() ?? "unknown"]++;
            }
        }
    }

    public void CalculateDifferences()
    {
        // Replaces any earlier result, so a second call recomputes from scratch.
        _differences = new Dictionary<string, List<DifferenceInfo>>();

        foreach (var property in typeof(ObdenixJson).GetProperties())
        {
            // Matches only properties declared exactly as List<object>; other list types are not
            // compared here.
            if (property.PropertyType == typeof(List<object>))
            {
                var oldList = property.GetValue(_oldJson) as List<object>;
                var newList = property.GetValue(_newJson) as List<object>;

                // If either side is null, no entry is written for this property, not even an empty
                // list.
                if (oldList != null && newList != null)
                {
                    _differences[property.Name] = CompareObjectList(oldList, newList);
                }
            }

            if (property.PropertyType == typeof(object))
            {
                var oldObj = property.GetValue(_oldJson);
                var newObj = property.GetValue(_newJson);

                if (oldObj != null && newObj != null)
                {
                    (_differences[property.Name]) = CompareObject(oldObj, newObj, property.Name);
                }
            }
        }

        // These run after the reflection loop so their fixed keys take precedence.
        CompareData();
        CompareScreenSizes();
        CompareScreens();
    }

    private void CompareScreens()
    {
        List<DifferenceInfo> differences = new List<DifferenceInfo>();
        var oldScreensTitles = _oldScreenControlls.Keys;
        var newscreensTitles = _newScreenControlls.Keys;

        // Screens are matched by title, so a renamed screen appears as one delete plus one add.
        var deletedScreens = oldScreensTitles.Except(newscreensTitles).Select(key => new DifferenceInfo()
        {
            ChangeType = ChangeType.Delete,
            Name = key
        });

        var addedScrens = newscreensTitles.Except(oldScreensTitles).Select(key => new DifferenceInfo()
        {
            ChangeType = ChangeType.Add,
            Name = key
        });

        differences.AddRange(deletedScreens);
        differences.AddRange(addedScrens);

        var screensInBothVersions = oldScreensTitles.Intersect(newscreensTitles);

        foreach (string screen in screensInBothVersions)
        {
            // A control type found only in the old screen is reported with its full old count as
            // removed.
            var deletedScreenControls = _oldScreenControlls[screen].Keys.Except(_newScreenControlls[screen].Keys)
                .Select(key => new DifferenceInfo()
                {
                    Description = $"Removed {_oldScreenControlls[screen][key]} control(s) of type {key}",
                    ChangeType = ChangeType.Delete,
                    Name = screen
                });

            var addedScreenControls = _newScreenControlls[screen].Keys.Except(_oldScreenControlls[screen].Keys)
                .Select(key => new DifferenceInfo()
                {
                    Description = $"Added {_newScreenControlls[screen][key]} control(s) of type {key}",
                    ChangeType = ChangeType.Add,
                    Name = screen
                });

            differences.AddRange(deletedScreenControls);
            differences.AddRange(addedScreenControls);

            var screenContolTypesInBothversions = _oldScreenControlls[screen].Keys.Intersect(_newScreenControlls[screen].Keys);

            foreach (string controlType in screenContolTypesInBothversions)
            {
                var oldCountOfControlType = _oldScreenControlls[screen][controlType];
                var newCountOfControlType = _newScreenControlls[screen][controlType];

                // Old 3 Buttons and new 5 give "Added 2 control(s) of type Button"; equal counts
                // add nothing.
                if (newCountOfControlType > oldCountOfControlType)
                {
                    differences.Add(new DifferenceInfo()
                    {
                        Description = $"Added {newCountOfControlType - oldCountOfControlType} control(s) of type {controlType}",
                        ChangeType = ChangeType.Add,
                        Name = screen
                    });
                }
                else if (newCountOfControlType < oldCountOfControlType)
                {
                    differences.Add(new DifferenceInfo()
                    {
                        Description = $"Removed {oldCountOfControlType - newCountOfControlType} control(s) of type {controlType}",
                        ChangeType = ChangeType.Delete,
                        Name = screen
                    });
                }
            }
        }

        _differences["Screens"]=differences;
    }

    private void CompareScreenSizes()
    {
        List<DifferenceInfo> differences = new List<DifferenceInfo>();

        // Both ScreenSize values must be non-null. A width change from 800 to 1024 is reported as
        // "Width: 800 >> 1024".
        if (_oldJson.ScreenSize.Width != _newJson.ScreenSize.Width)
        {
            differences.Add(new DifferenceInfo()
            {
                ChangeType = ChangeType.Modify,
                Description = $"Width: {_oldJson.ScreenSize.Width} >> {_newJson.ScreenSize.Width}",
                Name = "Width",
            });
        }

        if (_oldJson.ScreenSize.Height != _newJson.ScreenSize.Height)
        {
            differences.Add(new DifferenceInfo()
            {
                ChangeType = ChangeType.Modify,
                Description = $"Height: {_oldJson.ScreenSize.Height} >> {_newJson.ScreenSize.Height}",
                Name = "Height",
            });
        }

        // The key is always written, with an empty list when neither dimension changed.
        _differences["ScreenSize"] = differences;
    }

    private void CompareData()
    {
        // Data must be non-null on both sides; its elements are compared by Name like other object
        // lists.
        _differences["Data"] = CompareObjectList(_oldJson.Data.Elements, _newJson.Data.Elements);
    }

    private List<DifferenceInfo> CompareObjectList(List<object> oldList, List<object> newList)
    {
        List<DifferenceInfo> differences = new List<DifferenceInfo>();

        // Each list becomes a map from item Name to the item's ToString text, which is the basis
        // for matching and change detection.
        Dictionary<string, string> _oldItems = FormatItems(oldList);
        Dictionary<string, string> _newItems = FormatItems(newList);

        var deletedItems = _oldItems.Keys.Except(_newItems.Keys).Select(key => new DifferenceInfo()
        {
            ChangeType = ChangeType.Delete,
            Name = key,
        });

        var addedItems = _newItems.Keys.Except(_oldItems.Keys).Select(key => new DifferenceInfo()
        {
            ChangeType = ChangeType.Add,
            Name = key,
        });


        var ItemsInBothVersions = _newItems.Keys.Intersect(_oldItems.Keys).ToList();

        differences.AddRange(deletedItems);
        differences.AddRange(addedItems);

        foreach (string name in ItemsInBothVersions)
        {
            // A modification is detected only by differing text, and no description of what
            // changed is recorded.
            if (_oldItems[name] != _newItems[name])
            {
                differences.Add(new DifferenceInfo()
                {
                    Name = name,
                    ChangeType = ChangeType.Modify,
                });
            }
        }

        return differences;
    }

    private List<DifferenceInfo> CompareObject(object oldObj, object newObj, string name)
    {
        List<DifferenceInfo> differences = new List<DifferenceInfo>();
        // Objects count as equal when their ToString text matches; for JSON token values that text
        // is their serialized JSON.
        var oldString = oldObj.ToString();

        var newString = newObj.ToString();
        if (oldString != newString)
        {
            differences.Add(new DifferenceInfo()
            {
                Name = name,
                ChangeType = ChangeType.Modify,
            });
        }

        return differences;
    }

    private Dictionary<string, string> FormatItems(List<object> itemList)
    {
        Dictionary<string, string> items = new();
        foreach (var item in itemList)
        {
            var jObj = JObject.FromObject(item);
            var name = jObj["Name"];
            // Items without a Name are skipped and so never show up as differences.
            if (name != null)
            {
                // Dictionary.Add throws if two items in one list share the same Name.
                items.Add(name.ToString(), item.ToString() ?? "");
            }
        }

        return items;
    }
}
