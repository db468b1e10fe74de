/*
 * Filter operators for hub list data, each with its symbol or phrase in a Description attribute;
 * for example, EQ carries == and StartWith carries Start with.
 */
using Obdenix.HUB.Data.Models;
using System.ComponentModel;

namespace Obdenix.HUB.BLL.DTO.Request.ExternalWebAPI
{
    public enum HubListDataFilterChangerOperators
    {
        [Description("==")] EQ,
        [Description("<")] LT,
        [Description("<=")] LE,
        [Description(">=")] GE,
        [Description(">")] GT,
        [Description("!=")] NE,
        [Description("Start with")] StartWith,
        [Description("Ends with")] EndsWith,
        [Description("Contains")] Contains,
    }
}
