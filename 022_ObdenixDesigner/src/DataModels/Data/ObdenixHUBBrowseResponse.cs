/*
 * Carries a browse result as an array of exposed data sources and has no logic of its own.
 */
namespace Obdenix.Designer.DataModels.Data
{ 
    class ObdenixHUBBrowseResponse
    {
        public ObdenixHUBDataSource[] ExposedDataSources { get; set; }
    }
}
