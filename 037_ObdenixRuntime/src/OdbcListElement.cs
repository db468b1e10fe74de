/*
 * Provides the shared reload path for SQL-backed lists whose subclasses pick the data helper.
 * Setup prepares the Statement script once; each reload evaluates it, runs it against the
 * connection string through DataHelper, and turns each returned row into an ObjectElement holding
 * one property per configured column. Items is replaced only after all rows are processed, so a
 * failed query leaves the previous items in place. A flag skips a reload that starts while another
 * is still running.
 */
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public abstract class OdbcListElement : ReloadableListElement
    {
        internal abstract OdbcDataHelper DataHelper { get; }

        public string Statement { get; set; }

        protected PreparedText PreparedStatement { get; set; }

        /// <summary>
        /// Any other connection type on the base class also yields null here, because of the as
        /// cast.
        /// </summary>
        public Obdenix.Runtime.ConnectionManager.OdbcConnection Connection => base.Connection as Obdenix.Runtime.ConnectionManager.OdbcConnection;

        private bool _currentlyrunning;

        protected override async Task SetupOverrideAsync()
        {
            PreparedStatement = await ScriptHelper.PrepareEvalTextAsync(Statement, true);
            await base.SetupOverrideAsync();
        }

        protected override void Validate()
        {
            Connection.Validate();

            // Statement is required because setup prepares it and every reload evaluates it.
            if (Statement.IsNullOrEmpty())
                throw new InvalidOperationException("Statement not defined for Bridge data source.");
        }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            // An overlapping reload is reported as success without touching Items.
            if (_currentlyrunning)
            {
                Log.Info("Skipping run '" + Name + "' because it's already running");
                return true;
            }

            try
            {
                if (Connection == null)
                {
                    Log.Error($"No credentials for '{Name}' found.");
                    return false;
                }

                _currentlyrunning = true;

                var statement = await ScriptHelper.EvalPreparedTextAsync(PreparedStatement).ConfigureAwait(true);

                var reader = DataHelper.GetData(Connection.ConnectionString, statement, -1);

                ObjectElementCollection data = new ObjectElementCollection();

                foreach (DataRow row in reader.Rows)
                {
                    try
                    {
                        ObjectElement obj = new ObjectElement();

                        // Matching is by exact, case-sensitive name, so a configured column
                        // missing from the result adds no property, and properties follow the
                        // order of Columns.
                        foreach (var column in Columns)
                        {
                            for (int i = 0; i < reader.Columns.Count; i++)
                            {
                                if (reader.Columns[i].ColumnName == column.ElementName)
                                {
                                    var value = row[i];

                                    // Database nulls get type defaults: Number gives 0, Boolean
                                    // false, String empty text; other column types keep the DBNull
                                    // value.
                                    if (value == null || value.GetType() == typeof(DBNull))
                                    {
                                        if (column.DataType == ListElementColumnDataType.Number)
                                            value = 0;

                                        if (column.DataType == ListElementColumnDataType.Boolean)
                                            value = false;
                                        else if (column.DataType == ListElementColumnDataType.String)
                                            value = string.Empty;
                                    }

                                    obj.Add(column.CreateProperty(value));
                                }
                            }
                        }

                        data.Add(obj);
                    }
                    catch (Exception e)
                    {
                        // A row that fails is logged and dropped, so one bad row does not lose the
                        // rest.
                        Log.Error(e);
                    }
                }

                Items = data;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
            finally
            {
                _currentlyrunning = false;
            }

            return true;
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (XElement dataElement in element.Elements())
            {
                if (dataElement.Name.LocalName.Equals("Statement", StringComparison.Ordinal))
                {
                    Statement = dataElement?.Value ?? string.Empty;
                }
            }
        }
    }
}
