/*
 * Converts the business layer's nested hub flow results (projects holding flows, which hold output
 * lists) into the public API response models with AutoMapper. Each element map renames fields and
 * sends its Child collection to the matching list map. Each list map uses a custom converter that
 * maps every item back through the element maps and turns a null source list into an empty one.
 */
using System.Collections.Generic;
using AutoMapper;
using Obdenix.HUB.BLL.DTO.Response.HubFlows;
using Obdenix.HUB.Public.Api.Models.Responses.HubFlows;
using HubFlowOutputListDto = Obdenix.HUB.BLL.DTO.Response.HubFlows.HubFlowOutputListResponse;
using HubFlowOutputListModel = Obdenix.HUB.Public.Api.Models.Responses.HubFlows.HubFlowOutputListResponse;
using HubFlowProjectResponse = Obdenix.HUB.Public.Api.Models.Responses.HubFlows.HubFlowProjectResponse;
using HubFlowResponse = Obdenix.HUB.Public.Api.Models.Responses.HubFlows.HubFlowResponse;

namespace Obdenix.HUB.Public.Api.MappingProfiles;

public sealed class HubFlowProfile: Profile
{
  /// <summary>
  /// Each level's Child member is resolved by the list maps registered at the end, so the three
  /// levels chain project to flow to output list.
  /// </summary>
  public HubFlowProfile()
  {
    // convert HubFlowOutputListProjectResponse to HubFlowProjectResponse
    CreateMap<HubFlowOutputListProjectResponse, HubFlowProjectResponse>()
      .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(m => m.HubFlowProjectId))
      .ForMember(dest => dest.Name, opt => opt.MapFrom(m => m.Name))
      .ForMember(dest => dest.ApplicationId, opt => opt.MapFrom(m => m.ApplicationId))
      .ForMember(dest => dest.IsSetActive, opt => opt.MapFrom(m => m.IsActive))
      .ForMember(dest => dest.LastUpdated, opt => opt.MapFrom(m => m.LastUpdated))
      .ForMember(dest => dest.LastActivated, opt => opt.MapFrom(m => m.LastActivated))
      .ForMember(dest => dest.HubFlows, opt => opt.MapFrom(m => m.Child));

    // convert HubFlowOutputListFlowResponse to HubFlowResponse
    CreateMap<HubFlowOutputListFlowResponse, HubFlowResponse>()
      .ForMember(dest => dest.HubFlowId, opt => opt.MapFrom(m => m.HubFlowId))
      .ForMember(dest => dest.Name, opt => opt.MapFrom(m => m.Name))
      .ForMember(dest => dest.LastStarted, opt => opt.MapFrom(m => m.LastStarted))
      .ForMember(dest => dest.OutputLists, opt => opt.MapFrom(m => m.Child));

    // This is the innermost level and has no Child to descend into; any destination member not
    // configured here is left to AutoMapper's name-matching convention.
    CreateMap<HubFlowOutputListDto, HubFlowOutputListModel>()
      .ForMember(dest => dest.ListId, opt => opt.MapFrom(m => m.HubFlowOutputListId))
      .ForMember(dest => dest.DataName, opt => opt.MapFrom(m => m.Name));

    // These list maps override AutoMapper's built-in collection mapping with converters that never
    // return null. For example, a project whose Child is null comes out with HubFlows set to an
    // empty list.
    CreateMap<List<HubFlowOutputListProjectResponse>, List<HubFlowProjectResponse>>().ConvertUsing<HubFlowProjectParameterConverter>();
    CreateMap<List<HubFlowOutputListFlowResponse>, List<HubFlowResponse>>().ConvertUsing<HubFlowParameterConverter>();
    CreateMap<List<HubFlowOutputListDto>, List<HubFlowOutputListModel>>().ConvertUsing<HubFlowOutputListParameterConverter>();
  }

  // parameter converter for a list of HubFlowOutputListProjectResponse to a list of HubFlowProjectResponse
  private sealed class HubFlowProjectParameterConverter : ITypeConverter<List<HubFlowOutputListProjectResponse>, List<HubFlowProjectResponse>>
  {
    /// <summary>
    /// Each item goes through context.Mapper, so the project element map applies and its Child
    /// recurses into the flow converter. The destination argument is ignored and a new list is
    /// always built.
    /// </summary>
    public List<HubFlowProjectResponse> Convert(List<HubFlowOutputListProjectResponse> source, List<HubFlowProjectResponse> destination, ResolutionContext context)
      => source?.Select(item => context.Mapper.Map<HubFlowProjectResponse>(item)).ToList() ?? [];
  }

  // parameter converter for a list of HubFlowOutputListFlowResponse to a list of HubFlowResponse
  private sealed class HubFlowParameterConverter : ITypeConverter<List<HubFlowOutputListFlowResponse>, List<HubFlowResponse>>
  {
    /// <summary>
    /// Works the same way as the project converter: items use the flow element map, whose Child
    /// goes on to the output list converter, and a null source gives an empty list.
    /// </summary>
    public List<HubFlowResponse> Convert(List<HubFlowOutputListFlowResponse> source, List<HubFlowResponse> destination, ResolutionContext context)
      => source?.Select(item => context.Mapper.Map<HubFlowResponse>(item)).ToList() ?? [];
  }

  // parameter converter for a list of HubFlowOutputListResponse to a list of HubFlowOutputListResponse
  private sealed class HubFlowOutputListParameterConverter : ITypeConverter<List<HubFlowOutputListDto>, List<HubFlowOutputListModel>>
  {
    /// <summary>
    /// Items use the output list element map; a null source again gives an empty list rather than
    /// null.
    /// </summary>
    public List<HubFlowOutputListModel> Convert(List<HubFlowOutputListDto> source, List<HubFlowOutputListModel> destination, ResolutionContext context)
      => source?.Select(item => context.Mapper.Map<HubFlowOutputListModel>(item)).ToList() ?? [];
  }
}
