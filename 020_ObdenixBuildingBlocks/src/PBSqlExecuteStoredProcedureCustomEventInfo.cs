namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_sql_executestoredprocedure" block.
    /// </summary>
    public class PBSqlExecuteStoredProcedureCustomEventInfo : CustomEventInfo
    {
    }
}
