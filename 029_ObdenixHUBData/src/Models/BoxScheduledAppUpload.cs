/*
 * Schedules a file head, by FileManagementBlobHeadId, for upload to a box in a box group at a
 * given DateTime, with optional upload-defined variables; all values are public fields.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxScheduledAppUpload
{
    public int BoxScheduledAppUploadId;
    public int BoxId;
    public int BoxGroupId;
    public long FileManagementBlobHeadId;
    public string? UploadDefinedVariables;
    public DateTime DateTime;

    public virtual Box? Box { get; set; }
    public virtual BoxGroup? BoxGroup { get; set; }
    public virtual FileManagementBlobHead? FileManagementBlobHead { get; set; }
}
