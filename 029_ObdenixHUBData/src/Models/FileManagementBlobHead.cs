/*
 * Describes a file or directory entry by path, file name, name on disk, type, size and timestamps,
 * and ties it to its stored versions, per-group access rights, scheduled app uploads and box group
 * applications.
 */
#pragma warning disable CS8632
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class FileManagementBlobHead
{
    public long FileManagementBlobHeadId { get; set; }
    public string? Path { get; set; }
    public string? Filename { get; set; }
    public string? UniqueNameOnDisk { get; set; }
    public string? FileType { get; set; }
    public bool IsDirectory { get; set; }
    public int Size { get; set; }
    public DateTime CreatedTime { get; set; }
    public DateTime LastModifiedTime { get; set; }

    /// <summary>
    /// No collection is created here, so each of the four is null on a new instance until assigned
    /// or loaded.
    /// </summary>
    public virtual ICollection<BoxScheduledAppUpload> BoxScheduledAppUploads { get; set; }
    public virtual ICollection<FileManagementBlob> Versions { get; set; }

    public virtual ICollection<FileManagementUserGroupAccessRight> AccessRights { get; set; }

    public virtual ICollection<BoxGroupApplication> BoxGroupApplications { get; set; }
}
