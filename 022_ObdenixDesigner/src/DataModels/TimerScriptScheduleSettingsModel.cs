/*
 * Maps a timer's schedule settings to and from compact JSON, using short property keys and one
 * settings factory for both directions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    internal partial class TimerScriptScheduleSettingsModel
    {
        #region Data mapped
        /// <summary>
        /// The short keys keep the JSON small; changing one means JSON written with the old key no
        /// longer fills this property.
        /// </summary>
        [JsonProperty(PropertyName = "tn")]
        public string TimeDataSourceName { get; set; }

        [JsonProperty(PropertyName = "rt")]
        public List<ReloadTime> ReloadTimes { get; set; }

        [JsonProperty(PropertyName = "m")]
        public bool Monday { get; set; }

        [JsonProperty(PropertyName = "tu")]
        public bool Tuesday { get; set; }

        [JsonProperty(PropertyName = "w")]
        public bool Wednesday { get; set; }

        [JsonProperty(PropertyName = "th")]
        public bool Thursday { get; set; }

        [JsonProperty(PropertyName = "f")]
        public bool Friday { get; set; }

        [JsonProperty(PropertyName = "sa")]
        public bool Saturday { get; set; }

        [JsonProperty(PropertyName = "su")]
        public bool Sunday { get; set; }
        #endregion

        #region Public methods
        public static TimerScriptScheduleSettingsModel FromJson(string jsonData)
        {
            try
            {
                // Any deserialization failure, such as malformed JSON, returns null rather than
                // throwing, so callers must handle null.
                return JsonConvert.DeserializeObject<TimerScriptScheduleSettingsModel>(jsonData, CreateSettings());
            }
            catch
            {
                return null;
            }
        }
        public static string ToJson(TimerScriptScheduleSettingsModel timerScriptScheduleSettingsModel)
        {
            // Null properties are left out, e.g. no time data source name writes no "tn" key,
            // while the day flags are always written.
            return JsonConvert.SerializeObject(timerScriptScheduleSettingsModel, CreateSettings());
        }
        #endregion

        #region Private methods
        private static JsonSerializerSettings CreateSettings()
        {
            // A fresh settings object per call; both directions use it, so null handling and
            // formatting agree.
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
            };
        }
        #endregion
    }
}
