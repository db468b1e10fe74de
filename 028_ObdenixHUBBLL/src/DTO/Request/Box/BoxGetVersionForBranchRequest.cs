/*
 * Carries a branch name for a version lookup and names no box.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGetVersionForBranchRequest
{
    public string Branch { get; set; }
}
