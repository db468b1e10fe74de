/*
 * Converts an animation definition to and from a pipe-separated text: a mode, then for custom mode
 * a '#'-separated list of single animations, then '#'-separated trigger keywords. Parsing
 * dispatches on the lower-cased mode. Template modes build their animation set through
 * CustomAnimationDefinition with the values 50 and 50. Custom mode hands each entry to
 * CustomAnimation.FromStringRepresentation and drops entries that fail. Writing emits the type
 * name and the serialized animations, then adds the options string that UpdateExecutionOptions
 * reads back when any trigger is on.
 */
using System;
using System.Linq;

namespace Obdenix.Runtime
{
    internal static class CustomAnimationConverter
    {
        /// <summary>
        /// Generates a CustomAnimationDefinition from a string representation.
        /// This method does NOT throw if a string can't be converted. An empty instance will be created instead.
        /// </summary>
        public static CustomAnimationDefinition FromStringRepresentation(string text)
        {
            // Created first so every early return still yields a usable definition, holding
            // whatever its constructor set.
            CustomAnimationDefinition definition = new CustomAnimationDefinition();

            if (text.IsNullOrWhiteSpace())
            {
                return definition;
            }

            // split all defintion parts, but ignore empty ones
            var parts = text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return definition;
            }
            else
            {
                string mode = parts[0].Trim().ToLower();
                // An unrecognized mode matches no case and leaves Type and AnimationSet as
                // constructed, yet still goes on to the execution options below.
                switch (mode)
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
                        // Enum.Parse ignores case here, so "FADEOUT" and "fadeout" resolve to the
                        // same member.
                        var type = (CustomAnimationTypes)Enum.Parse(typeof(CustomAnimationTypes), parts[0].Trim(), true);
                        definition.Type = type;
                        // For template modes the second field is never read: the set is rebuilt
                        // from the template, so animations written by ToStringRepresentation for
                        // these types are discarded on reload.
                        definition.AnimationSet = CustomAnimationDefinition.GetAnimationSetForTemplatedDefinition(type, 50, 50);
                        break;
                    case "custom":
                        definition.Type = CustomAnimationTypes.Custom;
                        if (parts.Length > 1)
                        {
                            // Each '#'-separated entry is one animation in its semicolon form;
                            // blank entries between two '#' are removed by the split, and entries
                            // that parse to null are skipped.
                            var animationParts = parts[1].Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                            CustomAnimationSet animationSet = new CustomAnimationSet();
                            foreach (var animationText in animationParts)
                            {
                                var animation = CustomAnimation.FromStringRepresentation(animationText);
                                if (animation != null)
                                {
                                    animationSet.Add(animation);
                                }
                            }
                            definition.AnimationSet = animationSet;
                        }
                        else
                        {
                            definition.AnimationSet = new CustomAnimationSet();
                        }
                        break;
                }

                // None stops here with its options untouched, matching ToStringRepresentation,
                // which writes only "None" for it.
                if (mode == "none")
                {
                    return definition;
                }

                // execution mode
                if (parts.Length > 2)
                {
                    // Options are read only from the third non-empty field, because
                    // RemoveEmptyEntries collapses "Zoom||T:SC" to two fields; in that case both
                    // triggers end up disabled.
                    UpdateExecutionOptions(definition.ExecutionOptions, parts[2]);
                }
                else
                {
                    // no execution mode found
                    definition.ExecutionOptions.IsPropertyChangeTriggerEnabled = false;
                    definition.ExecutionOptions.IsScreenChangeTriggerEnabled = false;
                }
            }

            return definition;
        }

        /// <summary>
        /// Generates the string representation of an CustomAnimationDefinition.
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
            else
            {
                // The output is the type name, '|', then the animations joined by '#', plus '|'
                // and the options when any trigger is enabled.
                return CreateStringRepresentationForExecutionOptions(customAnimationDefinition.Type.ToString() + "|" + string.Join("#", customAnimationDefinition.AnimationSet.Select(a => a.ToStringRepresentation())), customAnimationDefinition.ExecutionOptions) ?? "";
            }
        }

        private static void UpdateExecutionOptions(CustomAnimationExecutionOptions executionOptions, string definition)
        {
            // Both triggers are cleared first, so only keywords present in the text end up enabled
            // and any earlier values are overridden.
            executionOptions.IsScreenChangeTriggerEnabled = false;
            executionOptions.IsPropertyChangeTriggerEnabled = false;

            var keywordParts = definition.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in keywordParts)
            {
                // Matching ignores case and skips unknown keywords; "T:SC#T:PC" enables both
                // triggers.
                switch (part.ToLower())
                {
                    case "t:sc": executionOptions.IsScreenChangeTriggerEnabled = true; break;
                    case "t:pc": executionOptions.IsPropertyChangeTriggerEnabled = true; break;
                }
            }
        }

        private static string CreateStringRepresentationForExecutionOptions(string value, CustomAnimationExecutionOptions executionOptions)
        {
            // Only serialize the options if necessary.
            string optionsPart = executionOptions?.ToStringRepresentation();
            // With no trigger enabled, the options string is empty and no third field is written;
            // reading such text then disables both triggers.
            if (!optionsPart.IsNullOrEmpty())
            {
                return value + "|" + optionsPart;
            }
            else
            {
                return value;
            }
        }
    }
}
