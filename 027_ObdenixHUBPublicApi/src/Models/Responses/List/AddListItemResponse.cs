namespace Obdenix.HUB.Public.Api.Models.Responses.List;

/// <summary>
/// Represents the response model for adding an item to a list in the Obdenix Hub API.
/// </summary>
public class AddListItemResponse
{
	/// <summary>
	/// Gets or sets the collection of items that were added to the list.
	/// </summary>
	public List<AddListItemRowResponse> AddedItem { get; set; }
}

/// <summary>
/// Represents a single row in the response after adding an item to a list.
/// </summary>
public class AddListItemRowResponse
{
	/// <summary>
	/// Gets or sets the name of the column.
	/// </summary>
	public string Column { get; set; }

	/// <summary>
	/// Gets or sets the value of the item in the specified column.
	/// </summary>
	public object Value { get; set; }
}
