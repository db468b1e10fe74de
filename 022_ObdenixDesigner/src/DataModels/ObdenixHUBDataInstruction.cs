/*
 * Base for a HUB data instruction aimed at one named data source, with a payload of type T. The
 * name must not be null, empty or whitespace, and this is checked both at construction and in
 * Validate.
 */
using System;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public abstract class ObdenixHUBDataInstruction<T>
    {
        public string DataSourceName { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// The check is repeated in Validate because DataSourceName has a public setter.
        /// </summary>
        public ObdenixHUBDataInstruction(string dataSourceName)
        {
            if (string.IsNullOrWhiteSpace(dataSourceName))
            {
                throw new ArgumentException("Invalid data source name.");
            }

            this.DataSourceName = dataSourceName;
        }

        public virtual void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.DataSourceName))
            {
                throw new InvalidOperationException("Data source name must not be null or whitespace.");
            }
        }
    }
}
