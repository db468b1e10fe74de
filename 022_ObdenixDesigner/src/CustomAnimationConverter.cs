/*
 * Converts an animation definition to and from a text form split on '|'. The first segment names
 * the type, the second holds animation entries separated by '#', and an optional third holds
 * trigger flags separated by '#'. Parsing dispatches on the first segment. Templated types rebuild
 * their set from CustomAnimationDefinition instead of reading the second segment, while Custom
 * parses each entry through CustomAnimation.FromStringRepresentation. Writing emits the same
 * segments and drops the third when the options produce no text. For example,
 * "Custom|FadeIn;;;;1#Wait|t:sc" yields a Custom set with a fade-in to opacity 1 and a wait, with
 * only the screen-change trigger on.
 */
using System;
using System.Linq;

namespace Obdenix.Designer;

static class CustomAnimationConverter
{
    public static CustomAnimationDefinition FromStringRepresentation(string text)
    {
        var definition = new CustomAnimationDefinition();
        // Null or blank text returns a fresh definition with its default Type and options.
        if (text.IsNullOrWhiteSpace())
        {
            return definition;
        }

        // Empty segments are dropped, so "||" leaves no items and returns the default definition.
        var items = text.Split(new [] {'|'}, StringSplitOptions.RemoveEmptyEntries);
        if (items.Length == 0)
        {
            return definition;
        }

        // Matching ignores case and surrounding spaces. A keyword that matches no case leaves Type
        // at its default, and only the trigger handling below applies.
        switch (items[0].Trim().ToLower())
        {
            case "none":
                definition.Type = CustomAnimationTypes.None;
                break;

            case "zoom":
            case "default":
            case "fadeout":
            case "rotate":
            case "blink":
            case "verticalshake":
            case "horizontalshake":
            case "zigzagbounce":
                // The trimmed text is parsed with ignoreCase, so any casing maps to the enum
                // member. Any second segment is ignored for these types.
                var type = (CustomAnimationTypes) Enum.Parse(typeof(CustomAnimationTypes), items[0].Trim(), true);
                definition.Type         = type;
                definition.AnimationSet = CustomAnimationDefinition.GetAnimationSetForTemplatedDefinition(type, 50, 50);
                break;

            case "custom":
                definition.Type = CustomAnimationTypes.Custom;

                if (items.Length > 1)
                {
                    // An entry that fails to parse comes back null and is skipped, so one bad
                    // entry does not discard the others.
                    var animationsStringRepresentations = items[1].Split(new [] {'#'}, StringSplitOptions.RemoveEmptyEntries);
                    var set = new CustomAnimationSet();
                    foreach (var animationStringRepresentation in animationsStringRepresentations)
                    {
                        var animation = CustomAnimation.FromStringRepresentation(animationStringRepresentation);
                        if (animation != null)
                        {
                            set.Add(animation);
                        }
                    }
                    definition.AnimationSet = set;
                }
                else
                {
                    // Custom always gets a set, which is empty when there is no second segment.
                    definition.AnimationSet = new CustomAnimationSet();
                }
                break;
        }

        // None returns before trigger handling, leaving ExecutionOptions as constructed.
        if (items[0].Trim().ToLower() == "none")
        {
            return definition;
        }

        if (items.Length > 2)
        {
            UpdateExecutionOptions(definition.ExecutionOptions, items[2]);
        }
        else
        {
            // Without a trigger segment both triggers are off, the same result
            // UpdateExecutionOptions gives for an empty flag list.
            definition.ExecutionOptions.IsPropertyChangeTriggerEnabled = false;
            definition.ExecutionOptions.IsScreenChangeTriggerEnabled   = false;
        }

        return definition;
    }

    /// <summary>
    /// Null in gives null out. None writes only the type name, matching the early return in
    /// parsing.
    /// </summary>
    public static string ToStringRepresentation(CustomAnimationDefinition customAnimationDefinition)
    {
        if (customAnimationDefinition == null)
        {
            return null;
        }

        if (customAnimationDefinition.Type == CustomAnimationTypes.None)
        {
            return CustomAnimationTypes.None.ToString();
        }

        // Every type other than None writes its set, including templated types whose set the
        // parser rebuilds instead of reading back.
        var value = customAnimationDefinition.Type + "|" +
                    string.Join("#", customAnimationDefinition.AnimationSet.Select(a => a.ToStringRepresentation()));
        return CreateStringRepresentationForExecutionOptions(value, customAnimationDefinition.ExecutionOptions);
    }

    private static void UpdateExecutionOptions(CustomAnimationExecutionOptions executionOptions, string definition)
    {
        // Both flags are cleared first, so only listed flags end up on. Flags are matched in any
        // case, unknown flags are ignored and duplicates are harmless.
        executionOptions.IsScreenChangeTriggerEnabled   = false;
        executionOptions.IsPropertyChangeTriggerEnabled = false;

        var items = definition.Split('#', StringSplitOptions.RemoveEmptyEntries);
        foreach (var item in items)
        {
            switch (item.ToLower())
            {
                case "t:sc":
                    executionOptions.IsScreenChangeTriggerEnabled = true;
                    break;

                case "t:pc":
                    executionOptions.IsPropertyChangeTriggerEnabled = true;
                    break;
            }
        }
    }

    private static string CreateStringRepresentationForExecutionOptions(string value, CustomAnimationExecutionOptions executionOptions)
    {
        // Null options or an empty options string leave out the third segment.
        var stringRepresentation = executionOptions?.ToStringRepresentation();
        if (!stringRepresentation.IsNullOrEmpty())
        {
            return value + "|" + stringRepresentation;
        }
        return value;
    }
}
