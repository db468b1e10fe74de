using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.HUB.Common.Helpers
{
    /// <summary>
    /// Determines which datasources used by a HUB are restricted to higher license tiers.
    /// Used to decide whether a Basic box may install a HUB, in which case Professional or Enterprise is required.
    /// </summary>
    public static class DatasourceLicenseHelper
    {
        /// <summary>
        /// The package definition entry is looked up by this exact path in the archive; if it is
        /// not found, no datasources are reported.
        /// </summary>
        private const string PackageDefinitionEntry = "Obdenix.xml";
        private const string DataElementName = "Data";
        /// <summary>
        /// Appended to the element name to build the type name, so "EdgeList" becomes
        /// "EdgeListElementInfo".
        /// </summary>
        private const string ElementInfoSuffix = "ElementInfo";

        private sealed class DatasourceInfo
        {
            public string DisplayName { get; init; }
            public LicenseHelper.License[] AllowedLicenses { get; init; }
        }

        /// <summary>
        /// Community counts as an enterprise-level tier in both allow lists, matching
        /// RequiresLicenseCheck.
        /// </summary>
        private static readonly LicenseHelper.License[] EnterpriseOnly =
        {
            LicenseHelper.License.Enterprise,
            LicenseHelper.License.Community,
        };

        private static readonly LicenseHelper.License[] ProfessionalAndUp =
        {
            LicenseHelper.License.Professional,
            LicenseHelper.License.Enterprise,
            LicenseHelper.License.Community,
        };

        /// <summary>
        /// The keys must match XML element local names exactly, case included, because the comparer
        /// is ordinal; any element not listed here is treated as unrestricted.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DatasourceInfo> RestrictedDatasources =
            new Dictionary<string, DatasourceInfo>(StringComparer.Ordinal)
            {
                // Enterprise license only
                ["AzureEventHubList"] = new() { DisplayName = "Azure Event Hub", AllowedLicenses = EnterpriseOnly },
                ["AzureIoTHubList"] = new() { DisplayName = "Azure IoT Hub", AllowedLicenses = EnterpriseOnly },
                ["BacNetList"] = new() { DisplayName = "BACnet", AllowedLicenses = EnterpriseOnly },
                ["BeckhoffList"] = new() { DisplayName = "Beckhoff", AllowedLicenses = EnterpriseOnly },
                ["EdgeList"] = new() { DisplayName = "Obdenix Edge", AllowedLicenses = EnterpriseOnly },
                ["EthernetIpList"] = new() { DisplayName = "EtherNet/IP", AllowedLicenses = EnterpriseOnly },
                ["MitsubishiList"] = new() { DisplayName = "Mitsubishi", AllowedLicenses = EnterpriseOnly },
                ["ModbusList"] = new() { DisplayName = "Modbus", AllowedLicenses = EnterpriseOnly },
                ["MqttList"] = new() { DisplayName = "MQTT", AllowedLicenses = EnterpriseOnly },
                ["OpcUaList"] = new() { DisplayName = "OPC UA", AllowedLicenses = EnterpriseOnly },
                ["RockwellList"] = new() { DisplayName = "Rockwell", AllowedLicenses = EnterpriseOnly },
                ["S7List"] = new() { DisplayName = "Siemens S7", AllowedLicenses = EnterpriseOnly },
                ["SapList"] = new() { DisplayName = "SAP", AllowedLicenses = EnterpriseOnly },

                // Professional license and up
                ["CsvList"] = new() { DisplayName = "CSV", AllowedLicenses = ProfessionalAndUp },
                ["CustomList"] = new() { DisplayName = "Custom", AllowedLicenses = ProfessionalAndUp },
                ["JSonList"] = new() { DisplayName = "JSON", AllowedLicenses = ProfessionalAndUp },
                ["MailList"] = new() { DisplayName = "Mail", AllowedLicenses = ProfessionalAndUp },
                ["NetworkFilesList"] = new() { DisplayName = "Network Files", AllowedLicenses = ProfessionalAndUp },
                ["ODataList"] = new() { DisplayName = "OData", AllowedLicenses = ProfessionalAndUp },
                ["OdbcList"] = new() { DisplayName = "ODBC", AllowedLicenses = ProfessionalAndUp },
                ["ObdenixDsList"] = new() { DisplayName = "Obdenix", AllowedLicenses = ProfessionalAndUp },
                ["ObdenixHUBDsList"] = new() { DisplayName = "Obdenix Hub", AllowedLicenses = ProfessionalAndUp },
                ["ObdenixHUBFilesList"] = new() { DisplayName = "Obdenix Hub Files", AllowedLicenses = ProfessionalAndUp },
                ["SqlServerNativeList"] = new() { DisplayName = "SQL Server", AllowedLicenses = ProfessionalAndUp },
                ["XmlList"] = new() { DisplayName = "XML", AllowedLicenses = ProfessionalAndUp },
            };

        /// <summary>
        /// License tiers in ascending order, checked to determine the minimal license required.
        /// </summary>
        private static readonly LicenseHelper.License[] PurchasableLicenses =
        {
            LicenseHelper.License.Basic,
            LicenseHelper.License.Professional,
            LicenseHelper.License.Enterprise,
        };

        /// <summary>
        /// A restricted datasource element contained in a HUB.
        /// </summary>
        public sealed class RestrictedDatasource
        {
            /// <summary>
            /// The datasource name as assigned in Obdenix Designer.
            /// </summary>
            public string Name { get; init; }
            /// <summary>
            /// The datasource element type name, for example "EdgeListElementInfo".
            /// </summary>
            public string ElementTypeName { get; init; }
            /// <summary>
            /// The presentable datasource type name, for example "Obdenix Edge".
            /// </summary>
            public string DisplayName { get; init; }
            public LicenseHelper.License[] AllowedLicenses { get; init; }

            /// <summary>
            /// Indicates whether this datasource is available for the given license tier.
            /// </summary>
            public bool IsAllowedFor(LicenseHelper.License license)
            {
                // A datasource built without AllowedLicenses throws here, so both allow lists must
                // always be set.
                return AllowedLicenses.Contains(license);
            }
        }

        /// <summary>
        /// Indicates whether the license check applies to the given box license at all.
        /// Enterprise and Community boxes benefit from every HUB unconditionally.
        /// </summary>
        public static bool RequiresLicenseCheck(LicenseHelper.License boxLicense)
        {
            // Professional, Basic and any other tier still go through the check.
            return boxLicense != LicenseHelper.License.Enterprise
                && boxLicense != LicenseHelper.License.Community;
        }

        /// <summary>
        /// Determines all restricted datasources used by the HUB contained in the given instance bundle (.pbm or .pbmx).
        /// </summary>
        public static IReadOnlyList<RestrictedDatasource> GetRestrictedDatasources(ZipArchive package)
        {
            // A null package or a missing definition entry both mean no restricted datasources.
            var entry = package?.GetEntry(PackageDefinitionEntry);
            if (entry == null)
            {
                return Array.Empty<RestrictedDatasource>();
            }

            using var stream = entry.Open();
            // Malformed XML throws here; only the missing-entry and missing-Data cases return an
            // empty list.
            var definition = XElement.Load(stream);
            var ns = definition.GetDefaultNamespace();
            // The Data element is looked up in the document's default namespace, so a definition
            // that puts it in another namespace is not found.
            var dataElement = definition.Element(ns + DataElementName);

            if (dataElement == null)
            {
                return Array.Empty<RestrictedDatasource>();
            }

            var datasources = new List<RestrictedDatasource>();

            // Only the direct children of Data are checked; nested elements are never examined.
            foreach (var element in dataElement.Elements())
            {
                if (!RestrictedDatasources.TryGetValue(element.Name.LocalName, out var info))
                {
                    continue;
                }

                // Every matching element is added, so two datasources of the same type produce two
                // entries.
                datasources.Add(new RestrictedDatasource
                {
                    Name = element.Attribute("Name")?.Value ?? string.Empty,
                    // The type name is derived from the element name.
                    ElementTypeName = element.Name.LocalName + ElementInfoSuffix,
                    DisplayName = info.DisplayName,
                    AllowedLicenses = info.AllowedLicenses,
                });
            }

            return datasources;
        }

        /// <summary>
        /// Determines all provided restricted datasources that are not available for the given box license.
        /// An empty list means that the box license covers the complete HUB.
        /// </summary>
        public static IReadOnlyList<RestrictedDatasource> GetDatasourcesNotCoveredBy(IEnumerable<RestrictedDatasource> datasources, LicenseHelper.License boxLicense)
        {
            if (datasources == null)
            {
                return Array.Empty<RestrictedDatasource>();
            }

            return datasources.Where(datasource => !datasource.IsAllowedFor(boxLicense)).ToList();
        }

        /// <summary>
        /// Determines the minimal license tier required to use all provided datasources.
        /// </summary>
        public static LicenseHelper.License GetLicenseNeededFor(IEnumerable<RestrictedDatasource> datasources)
        {
            // A null or empty input yields Basic, since All is true for an empty list.
            var required = datasources?.ToList() ?? new List<RestrictedDatasource>();

            foreach (var license in PurchasableLicenses)
            {
                if (required.All(datasource => datasource.IsAllowedFor(license)))
                {
                    return license;
                }
            }

            // Reached only if some datasource allows none of the purchasable tiers.
            return LicenseHelper.License.Enterprise;
        }

        /// <summary>
        /// Determines the distinct presentable names of the provided restricted datasources.
        /// </summary>
        public static IReadOnlyList<string> GetDistinctDisplayNames(IEnumerable<RestrictedDatasource> datasources)
        {
            if (datasources == null)
            {
                return Array.Empty<string>();
            }

            // Datasources sharing a type are listed once. Example: two Modbus datasources give
            // just "Modbus".
            return datasources.Select(datasource => datasource.DisplayName).Distinct(StringComparer.Ordinal).ToList();
        }
    }
}
