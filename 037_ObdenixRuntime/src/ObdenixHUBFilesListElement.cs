/*
 * Loads a reloadable list of files from the hub. On each reload it evaluates HubPath as script
 * text and fetches files from that path, either flat or including subfolders. It then filters the
 * files by extension, sorts them newest first, caps them at MaxItems and replaces Items with the
 * new rows. Validate requires hub data access and a configured hub URL and user group key.
 * LoadDataFromXml reads DocumentType, HubPath and CheckSubfolders from child elements.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class ObdenixHUBFilesListElement : ReloadableListElement
    {
        private PreparedText _checkSubfoldersPreparedText;

        public string DocumentType { get; set; }

        public string HubPath { get; set; }

        public bool CheckSubfolders { get; set; }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            ObjectElementCollection newItems = new ObjectElementCollection();
            // A fresh id is passed to every EvalTextAsync call during a reload.
            var id = Guid.NewGuid().ToString();
            var hubPath = await ScriptHelper.EvalTextAsync(id, HubPath).ConfigureAwait(false);
            var files = CheckSubfolders ? await HubFilesHelper.GetFilesRecursiveAsync(hubPath) : await HubFilesHelper.GetFilesFlatAsync(hubPath);

            // "all" keeps every file. Any other value is compared, case-insensitively and with a
            // leading dot, to the file type, so "pdf" keeps ".PDF".
            var sortedFiles = files
                .Where(f => DocumentType.ToString() == "all" || f.Type.Equals("." + DocumentType.ToString(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.Modified)
                .AsEnumerable();

            // A MaxItems of 0 or less means no cap. The cap is applied after sorting, so it keeps
            // the most recently modified files.
            if (MaxItems > 0)
            {
                sortedFiles = sortedFiles.Take(MaxItems);
            }

            foreach (var file in sortedFiles)
            {
                ObjectElement subItem = new ObjectElement();
                subItem.Add(Columns["Id"].CreateProperty(file.HeadId));
                subItem.Add(Columns["Name"].CreateProperty(file.Name));
                subItem.Add(Columns["Path"].CreateProperty(file.FilePath));
                subItem.Add(Columns["DateModified"].CreateProperty(file.Modified));
                subItem.Add(Columns["DateCreated"].CreateProperty(file.Created));
                subItem.Add(Columns["DocumentType"].CreateProperty(file.Type));
                // Size is stored as the formatted text returned by FormatFileSize, not as a
                // number.
                subItem.Add(Columns["Size"].CreateProperty(HubFilesHelper.FormatFileSize(file.Size)));
                subItem.Add(Columns["IsDirectory"].CreateProperty(file.IsDirectory));
                newItems.Add(subItem);
            }

            Items = newItems;
            Items = newItems;
            return true;
        }

        protected override void Validate()
        {
            // Check permission level for obdenix hub.
            RuntimeApplication.Current.CheckAccess(false, RA.ObdenixHubData);

            // Each check throws ArgumentException, which names the setting that is missing.
            if (string.IsNullOrWhiteSpace(RuntimeApplication.Current.ObdenixHubUrl))
            {
                throw new ArgumentException("Obdenix Hub List: Url is null or empty.");
            }

            if (string.IsNullOrWhiteSpace(RuntimeApplication.Current.ObdenixHubUserGroupKey))
            {
                throw new ArgumentException("Obdenix Hub List: User Group Key is null or empty.");
            }
        }

        public static ObdenixHUBFilesListElement FromXml(XElement element)
        {
            return FromXml<ObdenixHUBFilesListElement>(new ObdenixHUBFilesListElement(), element, "ObdenixHUBFilesList");
        }

        public override void LoadDataFromXml(XElement element)
        {
            // Read all properties from base XML element in parent class.
            base.LoadDataFromXml(element);
           
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Equals("DocumentType", StringComparison.Ordinal))
                {
                    DocumentType = child?.Value;
                }
                else if (child.Name.LocalName.Equals("HubPath", StringComparison.Ordinal))
                {
                    HubPath = child?.Value;
                }
                else if (child.Name.LocalName.Equals("CheckSubfolders", StringComparison.Ordinal))
                {
                    // Only the exact text "True" enables subfolders. "true" or any other value
                    // disables them.
                    CheckSubfolders = child?.Value == "True" ? true : false;
                }
            }
        }

        protected override async Task SetupOverrideAsync()
        {
            await base.SetupOverrideAsync();
        }
    }
}
