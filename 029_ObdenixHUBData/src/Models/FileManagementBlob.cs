/*
 * Records one version of a file head: its content hash, version timestamp, active flag, size,
 * optional user and differences text, linked back through FileManagementBlobHeadId.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class FileManagementBlob
{
    public long FileManagementBlobId { get; set; }
    public long FileManagementBlobHeadId { get; set; }
    public byte[]? ContentHash { get; set; }
    public DateTime Version { get; set; }
    public bool IsActive { get; set; }
    public int Size { get; set; }
    public string? User { get; set; }
    public string? Differences { get; set; }

    public virtual FileManagementBlobHead Head { get; set; }
}
