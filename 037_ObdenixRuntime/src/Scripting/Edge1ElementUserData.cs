/*
 * Lets a Lua script drive one edge of an edge list by setting its output pins and playing sounds
 * on it. The owning edge list supplies the edge type, the column index of the edge's name, the
 * write path and the device lookup. The name property at that index links this wrapped object
 * element to a device. The overloads that take a sound name parse it into EdgeSoundEfxEnum and
 * fall through to the numeric overloads.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class Edge1ElementUserData : ObjectElementUserData
    {
        /// <summary>
        /// Owning list, used for the type check, the name column index, pin writes and device
        /// lookup.
        /// </summary>
        private readonly EdgeListElement _edgeList;

        public Edge1ElementUserData(ObjectElement edge, EdgeListElement edgeList)
            : base(edge, null, true)
        {
            _edgeList = edgeList;
        }

        [MoonSharpVisible(true)]
        public void SetOutputPin(int pin, bool value)
        {
            // The check is on the list's edge type, not the device's; any other type only logs an
            // error and writes nothing.
            if (_edgeList.EdgeType == ObdenixEdgeType.Edge1)
            {
                foreach (DataElement element in Value.Properties)
                {
                    // Pin 3 matches the property named "OUT3"; only the first match is updated
                    // locally.
                    if (element.Name.Equals($"OUT{pin}", StringComparison.InvariantCulture))
                    {
                        element.Value = value;
                        break;
                    }
                }
                // The list write runs whether or not a local property matched, keyed by the edge's
                // name from the name column.
                _edgeList.WriteValue((Value.Properties[_edgeList.NameColIndex].Value as string), new KeyValuePair<string, bool>($"OUT{pin}", value));
                return;
            }
            Log.Error("Function 'setoutputpin' is only valid for Obdenix Edge classic.");
        }


        [MoonSharpVisible(true)]
        public void PlaySound(int sound)
        {
            try
            {
                // The one-argument form plays at volume 100.
                PlaySound(sound, 100);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(int sound, int volume)
        {
            try
            {
                var edgeId = Value.Properties[_edgeList.NameColIndex].Value as string;
                // The device is found by the edge's name taken from the name column.
                var edge = _edgeList.Devices.GetMapping(edgeId).Device;
                if (edge == null)
                {
                    Log.Error("No Obdenix Edge found for name " + edgeId);
                    return;
                }

                // Unlike SetOutputPin, this checks the device's own edge type.
                if (edge.EdgeType != ObdenixEdgeType.Edge1)
                {
                    Log.Error($"Sounds can only be used with the classic Obdenix Edge.");
                    return;
                }
                edge.PlaySound(sound, volume);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void PlaySound(string sound)
        {
            // A name that is not an enum member throws to the script instead of being logged.
            if (!Enum.TryParse(sound, out EdgeSoundEfxEnum soundEnum))
            {
                throw new MessageException("'" + sound + "' is not a valid identifier for a sound.");
            }
            // Routes through the int overload, so the volume is 100 and its errors are logged, not
            // thrown.
            PlaySound((int)soundEnum);
        }

        [MoonSharpVisible(true)]
        public void PlaySound(string sound, int volume)
        {
            if (!Enum.TryParse(sound, out EdgeSoundEfxEnum soundEnum))
            {
                throw new MessageException("'" + sound + "' is not a valid identifier for a sound.");
            }
            PlaySound((int)soundEnum, volume);
        }
    }
}
