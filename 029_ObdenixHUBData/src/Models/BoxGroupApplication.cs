/*
 * Links a box group to one file head as its application, holding the ids and an UpdatePending flag
 * in public fields rather than properties.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxGroupApplication
{
    public int BoxGroupAppUploadId;
    public int BoxGroupId;
    public long FileManagementBlobHeadId;
    public bool UpdatePending;

    public virtual BoxGroup? BoxGroup { get; set; }
    public virtual FileManagementBlobHead? FileManagementBlobHead { get; set; }
}
