/*
 * A role is an ID, a display name and eleven boolean permission flags. GetAvailableRoleNames turns
 * the flags into name strings. A role built from a name starts with only screenshot permission. A
 * clone keeps the same ID as its source.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.WebServer.Services.UserManagement;

public class Role
{
	/// <summary>
	/// These values equal the literals that GetAvailableRoleNames adds, so renaming a constant
	/// means changing the matching literal there too.
	/// </summary>
	public const string CanManageLogsRoleName = "CanManageLogs";
	public const string CanManageUsersRoleName = "CanManageUsers";
	public const string CanManageVisualizationsRoleName = "CanManageVisualizations";
	public const string CanReadDataRoleName = "CanReadData";
	public const string CanWriteDataRoleName = "CanWriteData";
	public const string CanSetPropertiesRoleName = "CanSetProperties";
	public const string CanSetResourcesRoleName = "CanSetResources";
	public const string CanSetResolutionRoleName = "CanSetResolution";
	public const string CanTakeScreenshotRoleName = "CanTakeScreenshot";
	public const string CanSetSystemSettingsRoleName = "CanSetSystemSettings";
	public const string CanUseCloudCommunicationRoleName = "CanUseCloudCommunication";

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

	/// <summary>
	/// Each instance gets a fresh GUID string as ID; Name stays null and every flag false.
	/// </summary>
	public Role()
	{
		ID = Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Unlike the parameterless constructor, this one also grants CanTakeScreenshot.
	/// </summary>
	public Role(string name)
	{
		ID = Guid.NewGuid().ToString();
		Name = name;
		CanTakeScreenshot = true;
	}

	/// <summary>
	/// Names come out in declaration order. For example, a role with only CanReadData and
	/// CanTakeScreenshot set gives ["CanReadData", "CanTakeScreenshot"]. With all set to true,
	/// every one of the eleven names is returned whatever the flags hold.
	/// </summary>
	public List<string> GetAvailableRoleNames(bool all = false)
	{
		List<string> list = new List<string>();
		if (CanManageLogs || all)
		{
			list.Add("CanManageLogs");
		}

		if (CanManageUsers || all)
		{
			list.Add("CanManageUsers");
		}

		if (CanManageVisualizations || all)
		{
			list.Add("CanManageVisualizations");
		}

		if (CanReadData || all)
		{
			list.Add("CanReadData");
		}

		if (CanWriteData || all)
		{
			list.Add("CanWriteData");
		}

		if (CanSetProperties || all)
		{
			list.Add("CanSetProperties");
		}

		if (CanSetResources || all)
		{
			list.Add("CanSetResources");
		}

		if (CanSetResolution || all)
		{
			list.Add("CanSetResolution");
		}

		if (CanTakeScreenshot || all)
		{
			list.Add("CanTakeScreenshot");
		}

		if (CanSetSystemSettings || all)
		{
			list.Add("CanSetSystemSettings");
		}

		if (CanUseCloudCommunication || all)
		{
			list.Add("CanUseCloudCommunication");
		}

		return list;
	}

	/// <summary>
	/// A shallow copy with the same ID as the source. All fields are strings or bools, so changing
	/// the copy's properties leaves the source unchanged.
	/// </summary>
	public Role MemberwiseClone()
	{
		return (Role)base.MemberwiseClone();
	}
}
