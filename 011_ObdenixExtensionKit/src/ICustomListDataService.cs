/*
 * Lets a custom list push live changes to a named list through IDataService. Push returns an
 * object bound to one list name and one service. Its Add, Update and Remove calls each build a
 * CustomListDataServicePushInfo tagged with an action name and hand it to Service.Push. A call
 * does nothing, without any signal, when the list name is empty, the service is missing, the index
 * is negative, or there are no items to send.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    public class CustomListDataService
    {
        public CustomListDataService(IDataService service)
        {
            Service = service;
        }

        public IDataService Service { get; }

        public CustomListDataServicePushObject Push(string listName) => new(listName, Service);
    }

    [DataContract]
    public class CustomListDataServicePushInfo
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("a")]
        public string Action { get; set; }
        /// <summary>
        /// Stays -1 for Add, which sends no position.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonPropertyName("p")]
        public int Index { get; set; } = -1;
        [DataMember(Order = 2)]
        [JsonPropertyName("i")]
        public CustomListObjectElementCollection Items { get; set; }
    }

    public class CustomListDataServicePushObject
    {
        public string ListName { get; set; }

        public IDataService Service { get; }

        /// <summary>
        /// Leaves Service null, and since Service has no setter, every push from such an object
        /// does nothing.
        /// </summary>
        public CustomListDataServicePushObject() { }

        public CustomListDataServicePushObject(string listName, IDataService service)
        {
            ListName = listName;
            Service = service;
        }

        public void Add(CustomListObjectElementCollection items)
        {
            if (!string.IsNullOrEmpty(ListName) && Service is not null && items is not null && items.Count > 0)
            {
                var i = new CustomListDataServicePushInfo() { Action = "Add", Items = items };
                Service.Push(ListName, i);
            }
        }

        public void Add(CustomListObjectElement item)
        {
            // A single non-empty element is wrapped in a one-item collection and sent through the
            // collection overload, which repeats the name and service checks.
            if (item is not null && item.Count > 0)
            {
                Add(new CustomListObjectElementCollection() { item });
            }
        }

        public void Update(int index, CustomListObjectElement item)
        {
            if (!string.IsNullOrEmpty(ListName) && Service is not null && index >= 0 && item is not null && item.Count > 0)
            {
                var i = new CustomListDataServicePushInfo() { Action = "Update", Index = index, Items = new CustomListObjectElementCollection() { item } };
                Service.Push(ListName, i);
            }
        }

        public void Remove(int index)
        {
            if (!string.IsNullOrEmpty(ListName) && Service is not null && index >= 0)
            {
                var i = new CustomListDataServicePushInfo() { Action = "Remove", Index = index };
                Service.Push(ListName, i);
            }
        }
    }
}
