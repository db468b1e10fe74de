/*
 * Sends box state updates to the database through a stored procedure, on a connection of its own
 * outside the EF context.
 */
using System.Linq;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace Obdenix.HUB.Data;

public class StoredProcedureExecutor
{
    private readonly string _connectionString;

    public StoredProcedureExecutor(string connectionString)
    {
        _connectionString = connectionString;
    }

    public async Task UpdateBoxStates(Dictionary<int, string> boxes)
    {
        // Each pair becomes a JSON object, e.g. {7: "A"} gives [{"BoxId":7,"BoxState":"A"}]; an
        // empty dictionary sends [].
        var boxesToUpdateJson = JsonConvert.SerializeObject(boxes.Select(box => new { BoxId = box.Key, BoxState = box.Value }).ToList());
        await using var conn = new SqlConnection(_connectionString);
        await using var cmd = new SqlCommand("spr_BoxStates_Update", conn);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@BoxStates", boxesToUpdateJson));

        await conn.OpenAsync();
        await cmd.ExecuteNonQueryAsync();
    }
}
