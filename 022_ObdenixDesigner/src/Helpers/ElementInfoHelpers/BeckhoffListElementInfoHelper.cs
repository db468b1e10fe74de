/*
 * Reads a TwinCAT PLC over ADS for a list element: it loads program and variable metadata into the
 * element info and fetches preview rows for the selected program. GetMetadata and ReloadVariables
 * both connect, read all symbols, dispose the client and stop the router, then flatten each
 * program's sub-symbols into variable entries through GetVariablesRecursive. GetPreviewDataAsync
 * fetches a table through BeckhoffDataHelper, aligns its column types with the previous preview
 * and lets the base class rebuild columns and items from it. In all three methods any failure
 * reaches the caller as a MessageException holding a resource text about the unreachable PLC and
 * the underlying error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using TwinCAT.Ads.TypeSystem;
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class BeckhoffListElementInfoHelper : ElementInfoHelper<BeckhoffListElementInfo>
    {
        internal BeckhoffListElementInfoHelper(BeckhoffListElementInfo elementInfo, BeckhoffConnectionInfo connection)
            : base(elementInfo)
        {
            // Every PLC call in this class goes through this connection, so a null one is rejected
            // at construction rather than on first use.
            InnerConnection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public BeckhoffConnectionInfo InnerConnection { get; set; }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            // The base call disposes the previous preview data before the new fetch starts.
            await base.GetPreviewDataAsync(cancellationToken);

            var elementInfoPreviewData = new ElementInfoPreviewData();

            // If the fetch throws, queryResult still refers to this empty table, so the finally
            // block always has a table to dispose.
            var queryResult = new DataTable("RESULT");
            try
            {
                // Task.Run unwraps the async delegate, so the awaited value is the fetched
                // DataTable and the fetch itself runs on the thread pool.
                queryResult = await Task.Run(() => BeckhoffDataHelper.GetDataAsync(InnerConnection, ElementInfo.SelectedProgram)).ConfigureAwait(false);

                // With no previous preview the column counts cannot match and the new table's
                // types stay as fetched.
                await ChangeColumnTypes(LastPreviewData?.DataTable, queryResult).ConfigureAwait(false);

                elementInfoPreviewData.DataTable = queryResult;

                // LastPreviewData must be set first because UpdatePreviewData reads its table to
                // rebuild the element's columns and items.
                LastPreviewData = elementInfoPreviewData;

                UpdatePreviewData();
            }
            catch(Exception ex)
            {
                StringBuilder err = new StringBuilder();
                err.AppendLine(ResourcesHelper.GetValue("EthernetIpDataClient_PlcCouldNotBeReached"));
                err.AppendLine();
                // The inner exception is preferred so that a wrapped error still shows its root
                // cause.
                err.AppendLine((ex.InnerException ?? ex).Message);

                throw new MessageException(err.ToString());
            }
            finally
            {
                // The table stored in LastPreviewData is kept for the preview; any other table
                // is disposed here.
                if (!ReferenceEquals(LastPreviewData?.DataTable, queryResult))
                {
                    queryResult?.Dispose();
                }
            }

            return;
        }

        /// <summary>
        /// This method fetches all TwinCAT programs, their variables and the respective properties.  
        /// </summary>
        public async Task GetMetadata(CancellationToken cancellationToken)
        {         

            try
            {
                var programCollection = new BeckhoffProgramInfoCollection();

                // The client is disposed and the router stopped right after the symbol read; the
                // loop below uses only the returned symbol collection.
                AdsClient tcClient = InnerConnection.ConnectToPlc().Result;
                var programs = InnerConnection.GetAllSymbolsAsync(tcClient).Result;
                tcClient.Dispose();
                InnerConnection.StopRouter();

                // Each top-level symbol becomes one program entry named by its instance name.
                foreach (var program in programs.Symbols)
                {
                    var program_struct = new BeckhoffProgramInfo();
                    program_struct.Name = program.InstanceName;

                    var vars = GetVariablesOfProgram(program);
                    program_struct.BeckhoffVariableInfoCollection = vars;

                    programCollection.Add(program_struct);
                }

                // The collection is assigned only after every program is built, so a failure
                // midway leaves the previous ProgramCollection in place.
                ElementInfo.ProgramCollection = programCollection;
            } 

            catch (Exception ex)
            {
                StringBuilder err = new StringBuilder();
                err.AppendLine(ResourcesHelper.GetValue("EthernetIpDataClient_PlcCouldNotBeReached"));
                err.AppendLine();
                // Task.Result throws an AggregateException, so its InnerException carries the
                // actual connection or read error.
                err.AppendLine((ex.InnerException ?? ex).Message);

                throw new MessageException(err.ToString());
            }
        }

        /// <summary>
        /// This method reloads the variables of the selected TwinCAT program. Variables whose path is found in the list "oldVariables" keep their selection state.
        /// </summary>
        public async Task ReloadVariables(BeckhoffVariableInfoCollection oldVariables, CancellationToken cancellationToken)
        {
            try
            {
                var newVarList = new BeckhoffVariableInfoCollection();

                AdsClient tcClient = InnerConnection.ConnectToPlc().Result;
                var programs = InnerConnection.GetAllSymbolsAsync(tcClient).Result;
                tcClient.Dispose();
                InnerConnection.StopRouter();

                // The selected program is found again by comparing symbol instance names with its
                // stored Name.
                var f = programs.Symbols.FirstOrDefault(x => x.InstanceName == ElementInfo.SelectedProgram.Name);
                if (f == null)
                {
                    // This exception is also caught by the handler below and rewrapped with the
                    // unreachable-PLC text.
                    throw new MessageException(ResourcesHelper.GetValue("EditBeckhoffDataDialog_CouldNotReadFrom_0_", ElementInfo.SelectedProgram.Name));
                }
                newVarList = GetVariablesOfProgram(f);

                // Selection is carried over by Path: if the old list had MAIN.speed unselected,
                // the new MAIN.speed becomes unselected, while a new MAIN.temp keeps the default
                // true; with duplicate paths the first old match wins.
                foreach (var variable in newVarList)
                {
                    var c = oldVariables.FirstOrDefault(x => x.Path == variable.Path);
                    if (c != null)
                    {
                        variable.IsSelected = c.IsSelected;
                    }
                }

                // Replaces the variable collection on the ProgramCollection entry whose name
                // matches the selected program.
                ElementInfo.ProgramCollection.FirstOrDefault(x => x.Name == ElementInfo.SelectedProgram.Name).BeckhoffVariableInfoCollection = newVarList;
            }

            catch (Exception ex)
            {
                StringBuilder err = new StringBuilder();
                err.AppendLine(ResourcesHelper.GetValue("EthernetIpDataClient_PlcCouldNotBeReached"));
                err.AppendLine();
                err.AppendLine((ex.InnerException ?? ex).Message);

                throw new MessageException(err.ToString());
            }
        }

        public BeckhoffVariableInfoCollection GetVariablesOfProgram(ISymbol program)
        {
            return GetVariablesRecursive(program);
        }

        /// <summary>
        /// Since TwinCAT programs can have subprograms, this method is recursively called for retrieving all variables of a program.
        /// </summary>
        private BeckhoffVariableInfoCollection GetVariablesRecursive(ISymbol symbol)
        {
            // Returns a flat list: leaves of nested structs at any depth are added directly, in
            // symbol order.
            var variables = new BeckhoffVariableInfoCollection();
            foreach (var x in symbol.SubSymbols)
            {
                var dimensions = new List<Dimension>();

                // The struct itself gets no entry; only its members, recursively.
                if (x.Category == DataTypeCategory.Struct)
                {
                    variables.AddRange(GetVariablesRecursive(x));
                }
                else if (x.Category == DataTypeCategory.Array)
                {
                    // An array becomes one entry rather than one per element: DataTypeName is the
                    // element type, DataTypeCategory is the array's own category.
                    var array = (ArrayInstance)x;

                    foreach (var dimension in array.Dimensions)
                    {
                        dimensions.Add((Dimension)dimension);
                    }

                    // The name drops everything up to the first dot and turns the remaining dots
                    // into underscores, so MAIN.motor.speed gives motor_speed; a path without a
                    // dot is kept whole, because IndexOf returns -1.
                    var currentVar = new BeckhoffVariableInfo()
                    {
                        Name = x.InstancePath.Substring(x.InstancePath.IndexOf('.') + 1).Replace('.', '_'),
                        Path = x.InstancePath,
                        DataTypeName = array.ElementType.Name,
                        DataTypeCategory = array.DataType.Category,
                        Dimensions = GetDimensionsString(dimensions),
                        IsSelected = true
                    };

                    variables.Add(currentVar);
                }
                else
                {
                    // Every other category gets one entry with an empty dimension list, so its
                    // Dimensions text is None.
                    var currentVar = new BeckhoffVariableInfo()
                    {
                        Name = x.InstancePath.Substring(x.InstancePath.IndexOf('.') + 1).Replace('.', '_'),
                        Path = x.InstancePath,
                        DataTypeName = x.DataType.Name,
                        DataTypeCategory = x.DataType.Category,
                        Dimensions = GetDimensionsString(dimensions),
                        IsSelected = true
                    };

                    variables.Add(currentVar);
                }
            }
            return variables;
        }

        /// <summary>
        /// Bounds are listed in order, for example dimensions 0..9 and 1..3 give [0..9, 1..3]; a
        /// null or empty list gives None.
        /// </summary>
        private string GetDimensionsString(List<Dimension> dimensions)
        {
            if (dimensions == null || dimensions.Count == 0)
            {
                return "None";
            }
            else
            {
                var dimsString = new StringBuilder();
                dimsString.Append("[");

                for (int i = 0; i < dimensions.Count; i++)
                {
                    var d = dimensions[i];
                    dimsString.Append($"{dimensions[i].LowerBound}..{dimensions[i].UpperBound}");

                    if (i != dimensions.Count - 1)
                        dimsString.Append(", ");
                }
                dimsString.Append("]");

                return dimsString.ToString();
            }
        }
    }
}
