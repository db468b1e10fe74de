/*
 * Configures one AutoMapper map that flattens the response's rows of column/value items into one
 * flat AddedItem list.
 */
using AutoMapper;
using Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI;
using Obdenix.HUB.Public.Api.Models.Responses.List;

namespace Obdenix.HUB.Public.Api.MappingProfiles;

public sealed class ListProfile : Profile
{
    public ListProfile()
    {
        // Two rows of three items each give six entries, kept in row order.
        CreateMap<VariableListDataResponse, AddListItemResponse>()
            .ForMember(dest => dest.AddedItem, opt => opt.MapFrom(src =>
                src.Items.SelectMany(r => r.Select(item => new AddListItemRowResponse
                {
                    Column = item.Column,
                    Value = item.Value
                })).ToList()));
    }
}
