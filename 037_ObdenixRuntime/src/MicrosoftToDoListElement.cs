/*
 * Loads the tasks of one Microsoft To Do list through Microsoft Graph into the list's Items, one
 * row per task with ten fixed columns. LoadDataFromXml reads only SelectedListID, and each reload
 * fetches the list and copies each field as text. No conversion is applied: dates keep Graph's
 * string form and bodies are not stripped of markup. Validate requires a Graph connection that
 * carries an AuthToken.
 */
#nullable enable

using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the <see cref="ListElement"/> for retrieving data of Microsoft tasks.
    /// </summary>
    public class MicrosoftToDoListElement : ReloadableListElement
    {
        #region (=== Properties ===)

        /// <inheritdoc cref="DataElement.Connection"/>
        public new MicrosoftGraphConnection? Connection
        {
            // Returns null for connections of any other type, which Validate turns into an
            // exception.
            get { return base.Connection as MicrosoftGraphConnection; }
        }


        /// <summary>
        /// Gets or sets the ID of the selected list.
        /// </summary>
        public string? SelectedListID { get; set; }

        #endregion

        #region (=== Overrides ===)

        /// <inheritdoc cref="DataElement.ReloadOverrideAsync(Guid?)"/>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            // The whole list is fetched on every reload; there is no time filter and no paging in
            // this method.
            var data = await new MicrosoftGraphHelper().GetToDoTask(this.Connection, SelectedListID);

            var collection = new ObjectElementCollection();

            foreach (var task in data["value"].Children())
            {
                var item = new ObjectElement();

                var id = string.Empty;
                if (task["id"] != null)
                {
                    id = task["id"].ToString();
                }

                var title = string.Empty;
                if (task["title"] != null)
                {
                    title = task["title"].ToString();
                }

                var status = string.Empty;
                if (task["status"] != null)
                {
                    status = task["status"].ToString();
                }

                var importance = string.Empty;
                if (task["importance"] != null)
                {
                    importance = task["importance"].ToString();
                }

                // The body content is copied as returned, without the HTML stripping the Teams and
                // Outlook elements apply.
                var messageBody = string.Empty;
                if (task["body"] != null && task["body"]["content"] != null)
                {
                    messageBody = task["body"]["content"].ToString();
                }

                var createdDate = string.Empty;
                if (task["createdDateTime"] != null)
                {
                    // createdDateTime is read as a plain value, while completed and due dates are
                    // objects whose nested "dateTime" is taken and whose time zone part is
                    // ignored.
                    createdDate = task["createdDateTime"].ToString();
                }

                var completedDate = string.Empty;
                if (task["completedDateTime"] != null && task["completedDateTime"]["dateTime"] != null)
                {
                    completedDate = task["completedDateTime"]["dateTime"].ToString();
                }

                var dueDate = string.Empty;
                if (task["dueDateTime"] != null && task["dueDateTime"]["dateTime"] != null)
                {
                    dueDate = task["dueDateTime"]["dateTime"].ToString();
                }

                var categories = string.Empty;
                if (task["categories"] != null)
                {
                    // ToString on a JSON array yields indented JSON text, so two categories become
                    // a multi-line string with brackets and quotes, not a comma-separated list.
                    categories = task["categories"].ToString();
                }

                var hasAttachments = string.Empty;
                if (task["hasAttachments"] != null)
                {
                    // A JSON boolean converts to "True" or "False", so this column holds text
                    // rather than a bool.
                    hasAttachments = task["hasAttachments"].ToString();
                }

                // These column names, spaces included, must match the element's column definitions
                // exactly.
                item.Add(Columns["Id"].CreateProperty(id));
                item.Add(Columns["Title"].CreateProperty(title));
                item.Add(Columns["Status"].CreateProperty(status));
                item.Add(Columns["Importance"].CreateProperty(importance));
                item.Add(Columns["Content"].CreateProperty(messageBody));
                item.Add(Columns["Created Date"].CreateProperty(createdDate));
                item.Add(Columns["Completed Date"].CreateProperty(completedDate));
                item.Add(Columns["Due Date"].CreateProperty(dueDate));
                item.Add(Columns["Categories"].CreateProperty(categories));
                item.Add(Columns["Has Attachments"].CreateProperty(hasAttachments));

                collection.Add(item);
            }

            // The new collection replaces Items wholesale, so tasks removed from the list
            // disappear on the next reload.
            this.Items = collection;

            return true;
        }

        /// <inheritdoc cref="DataElement.LoadDataFromXml(XElement)" />
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var subElement in element.Elements())
            {
                // Only SelectedListID is read here; every other child element is left to the base
                // class or ignored.
                if (subElement.Name.LocalName.Equals(nameof(SelectedListID), StringComparison.Ordinal))
                {
                    SelectedListID = subElement?.Value;
                }
            }
        }

        #endregion

        #region (=== Static Methods ===)

        /// <summary>
        /// Creates a new instance of the <see cref="MicrosoftToDoListElement"/> class from the specified XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The element.</returns>
        public static MicrosoftToDoListElement FromXml(XElement element)
        {
            return FromXml(new MicrosoftToDoListElement(), element, "MicrosoftToDoList");
        }
        #endregion

        protected override void Validate()
        {
            if (this.Connection?.AuthToken == null)
            {
                throw new InvalidOperationException("The credential set is not valid or can not be found.");
            }
        }
    }
}
