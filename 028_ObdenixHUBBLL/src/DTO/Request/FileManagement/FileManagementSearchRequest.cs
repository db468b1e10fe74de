/*
 * Carries a search string for the inherited location; case sensitivity stays off unless set to
 * true.
 */
using System;

namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementSearchRequest : FileManagementLocationRequest
{
	public string searchString { get; set; }

	public Boolean caseSensitive { get; set; } = false;
}
