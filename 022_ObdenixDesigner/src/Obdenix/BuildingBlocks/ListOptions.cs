/*
 * Turns a free-form option string into three boolean flags by lowercasing it and searching it for
 * keywords. Any flag whose keyword is not found stays false.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using System.Linq;
    using System.Data.SqlClient;

    internal class ListOptions
    {
        public bool IgnoreDataflows { get; set; }

        public bool VariableListsOnly { get; set; }

        public bool ReloadableListsOnly { get; set; }

        public static ListOptions FromString(string listString)
        {
            ListOptions options = new ListOptions();
            
            listString = listString?.ToLowerInvariant();

            // The exact value "#list#" leaves every flag false. Otherwise each keyword is a plain
            // substring test on the lowercased text, so "IgnoreDataflows,ReloadableListsOnly" sets
            // two flags, and order or separators make no difference.
            if (listString.IsNotNullOrEmpty() && listString != "#list#")
            {
                if (listString.Contains("ignoredataflows"))
                {
                    options.IgnoreDataflows = true;
                }

                if (listString.Contains("variablelistsonly"))
                {
                    options.VariableListsOnly = true;
                }

                if (listString.Contains("reloadablelistsonly"))
                {
                    options.ReloadableListsOnly = true;
                }
            }

            return options;
        }
    }
}
