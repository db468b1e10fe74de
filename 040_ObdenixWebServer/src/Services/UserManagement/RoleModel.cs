/*
 * A flat data copy of a Role's ID, name and eleven flags, without Role's GUID generation or name
 * listing. The parameterless constructor leaves the ID and name null and every flag false.
 */
namespace Obdenix.WebServer.Services.UserManagement;

public class RoleModel
{
	public string ID { get; set; }
	public string Name { get; set; }
	public bool CanManageLogs { get; set; }
	public bool CanManageUsers { get; set; }
	public bool CanManageVisualizations { get; set; }
	public bool CanReadData { get; set; }
	public bool CanWriteData { get; set; }
	public bool CanSetProperties { get; set; }
	public bool CanSetResources { get; set; }
	public bool CanSetResolution { get; set; }
	public bool CanTakeScreenshot { get; set; }
	public bool CanSetSystemSettings { get; set; }
	public bool CanUseCloudCommunication { get; set; }

	public RoleModel()
	{

	}

	/// <summary>
	/// Copies each property one to one, so a flag added to Role must also be added here or it is
	/// dropped. A null role throws NullReferenceException on the first access.
	/// </summary>
	public RoleModel(Role role)
	{
		this.ID = role.ID;
		this.Name = role.Name;
		this.CanManageLogs = role.CanManageLogs;
		this.CanManageUsers = role.CanManageUsers;
		this.CanManageVisualizations = role.CanManageVisualizations;
		this.CanReadData = role.CanReadData;
		this.CanWriteData = role.CanWriteData;
		this.CanSetProperties = role.CanSetProperties;
		this.CanSetResources = role.CanSetResources;
		this.CanSetResolution = role.CanSetResolution;
		this.CanTakeScreenshot = role.CanTakeScreenshot;
		this.CanSetSystemSettings = role.CanSetSystemSettings;
		this.CanUseCloudCommunication = role.CanUseCloudCommunication;
	}
}
