namespace Obdenix.HUB.BLL.DTO.Response;

/// <summary>
/// The response of the box availability.
/// </summary>
public class BoxAvailabilityResponse
{
    /// <summary>
    /// Gets or sets the list of boxes.
    /// </summary>
    public List<BoxAvailabilityItemResponse> Boxes { get; set; }
}

/// <summary>
/// Model for the box availability item.
/// </summary>
public class BoxAvailabilityItemResponse
{

    /// <summary>
    /// Gets or sets the box ID.
    /// </summary>
    /// <value>The box ID.</value>
    public int BoxID { get; set; }

    /// <summary>
    /// Gets or sets the name of the box.
    /// </summary>
    /// <value>The name of the box.</value>
    public string BoxName { get; set; }
    
    /// <summary>
    /// Gets or sets the box availability points.
    /// </summary>
    /// <value>The box availability points.</value>
    public List<BoxAvailabilityPoint> BoxAvailabilityPoints { get; set; }
}

/// <summary>
/// Model for the box availability point.
/// </summary>
public class BoxAvailabilityPoint
{
    /// <summary>
    /// Gets or sets the point date.
    /// </summary>
    /// <value>The point date.</value>
    public DateTime PointDate { get; set; }
    
    /// <summary>
    /// Gets or sets the point seconds.
    /// </summary>
    /// <value>The point seconds.</value>
    public int PointSeconds { get; set; }
    
    /// <summary>
    /// Gets or sets the state of the box.
    /// </summary>
    /// <value>The state of the box.</value>
    public string BoxState { get; set; }
    
    /// <summary>
    /// Gets or sets the color.
    /// </summary>
    /// <value>The color.</value>
    public string Color { get; set; }
    
    /// <summary>
    /// Gets or sets the point date display.
    /// </summary>
    /// <value>The point date display.</value>
    public string PointDateDisplay { get; set; }
}
