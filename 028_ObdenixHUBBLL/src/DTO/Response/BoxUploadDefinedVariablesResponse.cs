/*
 * Describes the upload defined variables of one box, and of many boxes through a dictionary of
 * such per-box results keyed by an int. Both constructors create an empty collection, so callers
 * can add entries without checking for null.
 */
using Obdenix.HUB.Common.Models;
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxUploadDefinedVariablesResponse
    {
        public BoxUploadDefinedVariablesResponse()
        {
            UploadDefinedVariables = new List<UploadDefinedVariable>();
        }

        /// <summary>
        /// Callers set HasUploadDefinedVariables themselves; it is not computed from the list's
        /// count.
        /// </summary>
        public bool HasUploadDefinedVariables { get; set; }
        public int BoxId { get; set; }
        public List<UploadDefinedVariable> UploadDefinedVariables { get; set; }
    }

    public class UploadDefinedVariablesListResponse
    {
        public UploadDefinedVariablesListResponse()
        {
            UploadDefinedVariables = new Dictionary<int, BoxUploadDefinedVariablesResponse>();
        }

        public bool HasUploadDefinedVariables { get; set; }
        public Dictionary<int, BoxUploadDefinedVariablesResponse> UploadDefinedVariables { get; set; }
    }
}
