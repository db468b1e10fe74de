/*
 * Creates a shared variable list by building one T-SQL batch that, inside a transaction, creates a
 * table in the variablelist schema, records its object ID in SharedVariableLists and links the new
 * list to a user group. The batch ends with a SELECT of the new list id, which ExecuteScalarAsync
 * reads. Column validations can then be saved through the EF context, and
 * UpdateVariableListDBObjectIDsAsync runs last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Serilog;
using Obdenix.HUB.Common;
using Newtonsoft.Json.Linq;

namespace Obdenix.HUB.Data.Repositories
{
    using ColumnDefinitionMap = Dictionary<(SharedVariableListColumnTypeEnum, int?), string>;

    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// Create a new shared variable list based on its schema.
        /// </summary>
        /// <param name="tableName">The table name of the variable list.</param>
        /// <param name="description">The optional table description of the variable list.</param>
        /// <param name="userId">The id of the user who will own the variable list.</param>
        /// <param name="userGroupId">The id of the user group that will be granted access.</param>
        /// <returns>-1 if the creation was not successful, otherwise the id of the created variable list.</returns>
        public async Task<int> CreateSharedVariableListBySchemaAsync(string tableName, List<SharedVariableListSchemaColumnData> columns, string? description, int? userId, int? userGroupId, bool? createValidations = null)
        {
            await using var connection = new SqlConnection(this._connectionString);

            await connection.OpenAsync();

            StringBuilder sb = new();

            sb.AppendLine("BEGIN TRANSACTION");
            sb.AppendLine("BEGIN TRY");

            sb.AppendLine($"CREATE TABLE [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}(");

            sb.AppendLine("[ID] [bigint] IDENTITY(1,1) NOT NULL");

            foreach (var column in columns)
            {
                string defaultSql = "DEFAULT ";

                // An explicit default is converted by GetSqlValueFromString and wrapped in double
                // parentheses, so a value rendered as 5 becomes DEFAULT ((5)). Without one, the
                // type's default from GetSqlServerColumnTypeDefinitionDefault is used.
                defaultSql += column.DefaultValue != null ? $"(({DataTableHelper.GetSqlValueFromString(column.DefaultValue, column.Type)}))" : DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type);
                // Each column line starts with a comma because the ID column is always written
                // first.
                sb.AppendLine($",{DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} NOT NULL " + defaultSql);
            }
            // Brackets in the table name are doubled to fit inside the bracketed constraint name,
            // and a value from IdentifierHelper.GenerateID is appended to it.
            sb.AppendLine($"CONSTRAINT [PK_{tableName!.Replace("]", "]]")}_{IdentifierHelper.GenerateID()}] PRIMARY KEY CLUSTERED");

            sb.AppendLine("([ID] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");

            sb.AppendLine(") ON [PRIMARY]");

            /* Set object ID into system table */
            sb.AppendLine("DECLARE @ObjectID INT");
            // OBJECT_ID takes a string literal, so the bracket-quoted name also has its single
            // quotes doubled.
            sb.AppendLine($"SET @ObjectID = OBJECT_ID(N'[variablelist].{DataTableHelper.QuoteIdentifier(tableName).Replace("'", "''")}')");

            // A null description interpolates as nothing and is stored as an empty string. A null
            // userId is written as the SQL null literal.
            sb.AppendLine($"INSERT INTO [dbo].[SharedVariableLists] ([SharedVariableListDBObjectID], [Description], [OwnerUserID]) " +
                $"VALUES (@ObjectID, N'{description?.Replace("'", "''")}', {(userId == null ? "null" : userId)})");

            sb.AppendLine("DECLARE @SharedVariableList INT");
            // This must directly follow the SharedVariableLists insert, because a later insert
            // into a table with an identity column would change what SCOPE_IDENTITY returns.
            sb.AppendLine("SET @SharedVariableList = SCOPE_IDENTITY();");

            /* Link object ID to user group */
            if (userGroupId is null)
            {
                sb.AppendLine("DECLARE @UserGroupID INT");
                // With no group given, the first group row found for the user is taken. If the
                // user has none, @UserGroupID stays NULL.
                sb.AppendLine($"SELECT TOP 1 @UserGroupID = UserGroupID FROM UserGroupUsers Where UserId = {userId}");
                sb.AppendLine($"INSERT INTO [dbo].[UserGroupSharedVariableLists]([UserGroupID],[SharedVariableListID]) VALUES (@UserGroupID, @SharedVariableList)");
            }
            else
            {
                sb.AppendLine($"INSERT INTO [dbo].[UserGroupSharedVariableLists]([UserGroupID],[SharedVariableListID]) VALUES ({userGroupId}, @SharedVariableList)");
            }

            // Finish
            sb.AppendLine("COMMIT");
            sb.AppendLine("END TRY");
            // On any error the whole batch is rolled back and THROW re-raises it, so
            // ExecuteScalarAsync throws and none of the later steps run.
            sb.AppendLine("BEGIN CATCH");
            sb.AppendLine("ROLLBACK;");
            sb.AppendLine("THROW;");
            sb.AppendLine("END CATCH");
            // This SELECT sits after the CATCH block, so it only runs when the transaction
            // committed.
            sb.AppendLine("SELECT @SharedVariableList AS InsertedSharedVariableListID");

            string sql = sb.ToString();

            await using (var command = new SqlCommand(sql, connection))
            {
                int? insertedSharedVariableListId = null;
                insertedSharedVariableListId = (int?)(await command.ExecuteScalarAsync());

                // Validations are written only when createValidations is explicitly true. Null and
                // false both skip them.
                if (createValidations is true)
                {
                    // The Exists check needs a non-empty ValidationType, but the loop only filters
                    // out null. Once any column passes the check, columns with an empty
                    // ValidationType also get a row.
                    if (columns.Exists(column => !string.IsNullOrEmpty(column.ValidationType)))
                    {
                        if (insertedSharedVariableListId != null)
                        {
                            foreach (var column in columns
                                .Where(column => column.ValidationType != null)
                            )
                            {
                                Context.SharedVariableListColumnValidations.Add(new SharedVariableListColumnValidation
                                {
                                    SharedVariableListId = insertedSharedVariableListId.Value,
                                    ColumnName = column.Name,
                                    ValidationType = column.ValidationType,
                                    ValidationValue = column.ValidationValue,
                                    ValidationListId = column.ValidationListId,
                                    ValidationListColumnName = column.ValidationListColumnName
                                });
                            }
                            // This save is outside the SQL transaction, so if it fails, the table
                            // and list rows have already been committed.
                            await Context.SaveChangesAsync();
                        }
                    }
                }


                await this.UpdateVariableListDBObjectIDsAsync();


                // -1 is returned only when the batch produced no id.
                return insertedSharedVariableListId ?? -1;
            }
        }
    }
}
