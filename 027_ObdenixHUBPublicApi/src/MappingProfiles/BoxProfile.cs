/*
 * Translates between the business-layer box DTOs and the public API's box models through
 * AutoMapper. Response maps turn global-function descriptions and box listings into public models.
 * Along the way, numeric return and parameter types become type names, and box state can be
 * blanked on request. Request maps turn public run-function requests and list or variable edits
 * into business requests; the public box ID moves into DeviceId and BoxID is fixed at 0. The three
 * nested converters handle what member maps here do not: turning a return type number into a name,
 * and converting whole parameter lists.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI;
using Obdenix.HUB.Public.Api.Models.Request.Box;
using Obdenix.HUB.Public.Api.Models.Responses.Box;

namespace Obdenix.HUB.Public.Api.MappingProfiles;

public sealed class BoxProfile : Profile
{
    public BoxProfile()
    {
        CreateMap<GlobalFunctionConstraintResponse, BoxGlobalFunctionConstraint>()
            .ForMember(dest => dest.Max, opt => opt.MapFrom(r => r.Max))
            .ForMember(dest => dest.Min, opt => opt.MapFrom(r => r.Min))
            .ForMember(dest => dest.TickSize, opt => opt.MapFrom(r => r.TickSize))
            .ForMember(dest => dest.Type, opt => opt.MapFrom(r => r.Type))
            .ForMember(dest => dest.Values, opt => opt.MapFrom(r => r.Values));

        CreateMap<GlobalFunctionParameterResponse, BoxGlobalFunctionParameter>()
            .ForMember(dest => dest.Constraint, opt => opt.MapFrom(_ => _.Constraint))
            .ForMember(dest => dest.ParameterName, opt => opt.MapFrom(src => src.ParameterName))
            .ForMember(dest => dest.UseConstraint, opt => opt.MapFrom(src => src.UseConstraint))
            .ForMember(dest => dest.ParameterType, opt => opt.MapFrom(src => src.ParameterType));

        // Registering a converter for the whole list type makes AutoMapper hand lists of exactly
        // this type to GlobalFunctionResponseParameterConverter instead of mapping items one by
        // one, so edits to the element or constraint maps above do not change list results.
        CreateMap<List<GlobalFunctionParameterResponse>, List<BoxGlobalFunctionParameter>>().ConvertUsing(new GlobalFunctionResponseParameterConverter());

        // ReturnType goes through ReturnTypeConverter, so an int 3 becomes "String" and an unknown
        // value such as 9 becomes "Undefined"; Parameters reaches the list converter when its
        // source is a List<GlobalFunctionParameterResponse>.
        CreateMap<GlobalFunctionResponse, BoxGlobalFunctionResponse>()
            .ForMember(dest => dest.Name, opt => opt.MapFrom(r => r.Name))
            .ForMember(dest => dest.Parameters, opt => opt.MapFrom(r => r.Parameters))
            .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description))
            .ForMember(dest => dest.ReturnType, opt => opt.ConvertUsing(new ReturnTypeConverter(), src => src.ReturnType));


        // State is copied unless the caller passes an "ExcludeState" item of true in the mapping
        // options, in which case it becomes null; a missing key keeps the state, and a non-bool
        // value under that key throws InvalidCastException at the cast.
        CreateMap<BoxResponse, BoxesResponse>()
            .ForMember(dest => dest.Name, opt => opt.MapFrom(r => r.Name))
            .ForMember(dest => dest.RuntimeVersion, opt => opt.MapFrom(src => src.RuntimeVersion))
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(src => src.BoxID))
            .ForMember(dest => dest.IPAddress, opt => opt.MapFrom(src => src.IPAddress))
            .ForMember(dest => dest.Group, opt => opt.MapFrom(src => src.Group))
            .ForMember(dest => dest.BoxGroup, opt => opt.MapFrom(src => src.BoxGroup))

            .ForMember(dest => dest.State,
                opt => opt.MapFrom((src, _, _, context) =>
                    context.Items.ContainsKey("ExcludeState") && (bool)context.Items["ExcludeState"]
                        ? null
                        : src.State));

        // As with the response list, this converter replaces per-item mapping for run-function
        // parameter lists, copying only Name and Value.
        CreateMap<List<RunGlobalFunctionParameter>, List<BoxRunGlobalFunctionParameter>>().ConvertUsing(new GlobalFunctionRequestParameterConverter());

        // The public request's BoxId travels as DeviceId while BoxID is always 0; the four edit
        // maps below follow the same rule.
        CreateMap<RunGlobalFunctionRequest, BoxRunGlobalFunctionRequest>()
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(r => 0))
            .ForMember(dest => dest.DeviceId, opt => opt.MapFrom(r => r.BoxId))
            .ForMember(dest => dest.FunctionName, opt => opt.MapFrom(src => src.FunctionName))
            .ForMember(dest => dest.Parameters, opt => opt.MapFrom(src => src.Parameters));

        // Each list-edit request becomes a batch of exactly one instruction; Update addresses a
        // row by ListName and RowNumber and carries the new Data.
        CreateMap<UpdateBoxListRecordRequest, BoxUpdateVariablesRequest>()
            .ForMember(dest => dest.DeviceId, opt => opt.MapFrom(r => r.BoxId))
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(r => 0))
            .ForMember(dest => dest.ListInstructions,
                opt => opt.MapFrom(src => new List<ListInstruction>
                {
                    new()
                    {
                        Data = src.Data,
                        DataSourceName = src.ListName,
                        LineNumber = src.RowNumber,
                        OpCode = "Update"
                    }
                }));

        CreateMap<DeleteBoxListRecordRequest, BoxUpdateVariablesRequest>()
            .ForMember(dest => dest.DeviceId, opt => opt.MapFrom(r => r.BoxId))
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(r => 0))
            .ForMember(dest => dest.ListInstructions,
                opt => opt.MapFrom(src => new List<ListInstruction>
                {
                    new()
                    {
                        // Remove needs only the list and row, so Data is left unset.
                        DataSourceName = src.ListName,
                        LineNumber = src.RowNumber,
                        OpCode = "Remove"
                    }
                }));

        CreateMap<AddBoxListRecordRequest, BoxUpdateVariablesRequest>()
            .ForMember(dest => dest.DeviceId, opt => opt.MapFrom(r => r.BoxId))
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(r => 0))
            .ForMember(dest => dest.ListInstructions,
                opt => opt.MapFrom(src => new List<ListInstruction>
                {
                    new()
                    {
                        // Append carries Data for the named list without a LineNumber, since no
                        // row is addressed.
                        DataSourceName = src.ListName,
                        Data = src.Data,
                        OpCode = "Append"
                    }
                }));

        // Variable writes go into ScalarInstructions rather than ListInstructions, as one Set that
        // stores Value under VariableName.
        CreateMap<UpdateBoxVariableRequest, BoxUpdateVariablesRequest>()
            .ForMember(dest => dest.DeviceId, opt => opt.MapFrom(r => r.BoxId))
            .ForMember(dest => dest.BoxID, opt => opt.MapFrom(r => 0))
            .ForMember(dest => dest.ScalarInstructions,
                opt => opt.MapFrom(src => new List<ScalarInstruction>
                {
                    new()
                    {
                        Data = src.Value,
                        DataSourceName = src.VariableName,
                        OpCode = "Set"
                    }
                }));
    }

    /// <summary>
    /// Maps the numeric return type to its name: 1 gives "None", 2 to 4 give "Number", "String" and
    /// "Boolean", and 0 or any value outside 0–4 gives "Undefined".
    /// </summary>
    private sealed class ReturnTypeConverter : IValueConverter<int, string>
    {
        public string Convert(int sourceMember, ResolutionContext context)
        {


            return sourceMember switch
            {
                0 => "Undefined",
                1 => "None",
                2 => "Number",
                3 => "String",
                4 => "Boolean",
                _ => "Undefined"
            };
        }
    }

    private sealed class GlobalFunctionResponseParameterConverter : ITypeConverter<List<GlobalFunctionParameterResponse>, List<BoxGlobalFunctionParameter>>
    {
        /// <summary>
        /// Builds each output parameter by hand. ParameterType uses a narrower lookup than
        /// ReturnTypeConverter: only 2, 3 and 4 are named, and everything else, including 0 and 1,
        /// becomes "None", so 0 reads "None" here but "Undefined" as a return type.
        /// </summary>
        public List<BoxGlobalFunctionParameter> Convert(List<GlobalFunctionParameterResponse> source, List<BoxGlobalFunctionParameter> destination, ResolutionContext context)
        {
            // A null list maps to null rather than to an empty list; an empty list maps to a new
            // empty list.
            if (source == null) return null;

            // A null Constraint stays null; otherwise its five fields are copied into a new
            // constraint object.
            return source.Select(param => new BoxGlobalFunctionParameter
            {
                ParameterName = param.ParameterName,
                ParameterType = param.ParameterType switch { 2 => "Number", 3 => "String", 4 => "Boolean", _ => "None" },
                UseConstraint = param.UseConstraint,
                Constraint = param.Constraint != null ? new BoxGlobalFunctionConstraint
                {
                    Max = param.Constraint.Max,
                    Min = param.Constraint.Min,
                    TickSize = param.Constraint.TickSize,
                    Values = param.Constraint.Values,
                    Type = param.Constraint.Type
                } : null
            }).ToList();
        }
    }

    private sealed class GlobalFunctionRequestParameterConverter : ITypeConverter<List<RunGlobalFunctionParameter>, List<BoxRunGlobalFunctionParameter>>
    {
        public List<BoxRunGlobalFunctionParameter> Convert(List<RunGlobalFunctionParameter> source, List<BoxRunGlobalFunctionParameter> destination, ResolutionContext context)
        {
            // Null in gives null out, matching the response-side converter.
            if (source == null) return null;

            return source.Select(param => new BoxRunGlobalFunctionParameter
            {
                Name = param.Name,
                Value = param.Value
            }).ToList();
        }
    }

}
