/*
 * Pairs an admin login record's own integer id with the id of a user.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class AdminUserLogin
{
    public int AdminUserLoginID { get; set; }

    public int UserID { get; set; }
}
