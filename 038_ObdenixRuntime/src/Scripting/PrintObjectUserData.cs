/*
 * Gives Lua scripts a print job for the named printer. A script sets or loads a XAML FlowDocument
 * template, fills placeholders with Update, and then calls Print. Three states work together: the
 * original XML, a working copy with substitutions, and a lazily parsed FlowDocument cache. Setting
 * the XML or calling Update clears the cache, so the next Print parses the current working copy.
 * The PrintDialog is created on the first print and reused afterwards.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors;
using Obdenix.Runtime;
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Obdenix.Runtime.Scripting
{
    internal class PrintObjectUserData : ComplexElementUserData<string>
    {
        /// <summary>
        /// Holds the dialog from the first Print, so the printer queue is chosen only once.
        /// </summary>
        private PrintDialog _printDialog;
        private string _documentXml;
        private string _documentXmlWork;
        /// <summary>
        /// Caches the parsed working XML. Set to null whenever the text it came from changes.
        /// </summary>
        private FlowDocument _flowDocument;


        /// <summary>
        /// The wrapped value is the printer name given to the constructor. A blank name leaves the
        /// dialog's default queue in place.
        /// </summary>
        [MoonSharpVisible(true)]
        public string PrinterName { get => Value; }

        [MoonSharpVisible(true)]
        public bool Landscape
        {
            set;
            get;
        }

        [MoonSharpVisible(true)]
        public string DocumentXml
        {
            get => _documentXml;
            set
            {
                // Replacing the template discards earlier substitutions and the parsed document.
                _flowDocument = null;
                _documentXml = value;
                _documentXmlWork = value;
            }
        }


        public PrintObjectUserData(string printerName) : base(printerName)
        {
            
        }


        [MoonSharpVisible(true)]
        public void LoadDocumentXmlFromResource(string resourceName)
        {
            try
            {
                resourceName.ThrowIfNullOrWhiteSpace(nameof(resourceName));

                // Resolves the script's relative name against the resource base URI before the
                // resource manager looks it up.
                resourceName = new Uri(new Uri("ts-pbmxdata://Resources"), resourceName).ToString();

                var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceBySource(resourceName, true);
                if (resource == null)
                    throw new InvalidOperationException("Resource is not available.");

                string result;
                // Reads the resource stream synchronously by blocking on the async call.
                using (var resourceStream = resource.GetStreamDirectlyAsync().GetAwaiter().GetResult())
                using (var reader = new StreamReader(resourceStream))
                    result = reader.ReadToEnd();

                DocumentXml = result;
            }
            catch (System.Exception)
            {
                // Every failure, including a blank name or a missing resource, surfaces as this
                // same message.
                throw new System.Exception("loadDocumentXmlFromResource function (print object): unable to read from resource.");
            }
        }

        /// <summary>
        /// Substitutes placeholders from a Lua table. String keys are wrapped in hashes, so
        /// {name="Bob"} replaces #name#. Numeric keys are wrapped in braces, so {"a","b"} replaces
        /// {1} and {2}. Each pass starts from the original XML rather than the working copy, so
        /// repeated calls do not stack. Keys of other types are ignored.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Update(MoonSharp.Interpreter.Table data)
        {
            if (_documentXmlWork.IsNullOrWhiteSpace())
                throw new System.Exception("update function (print object): document XML is not defined.");

            if (data != null)
            {
                string documentXml = _documentXml;

                foreach (var pair in data.Pairs)
                {
                    if (pair.Key.Type == DataType.String)
                    {
                        string key = pair.Key.String ?? string.Empty;
                        if (key.IsNotNullOrEmpty())
                        {
                            if (!key.StartsWith("#"))
                                key = "#" + key;
                            if (!key.EndsWith("#"))
                                key += "#";
                            // A value's ToString may carry surrounding double quotes, and Trim
                            // removes them before insertion.
                            documentXml = documentXml.Replace(key, pair.Value.ToString().Trim('"'));
                        }
                    }
                    else if (pair.Key.Type == DataType.Number)
                    {
                        string key = pair.Key.Number.ToString();
                        if (key.IsNotNullOrEmpty())
                        {
                            if (!key.StartsWith("{"))
                                key = "{" + key;
                            if (!key.EndsWith("}"))
                                key += "}";
                            documentXml = documentXml.Replace(key, pair.Value.ToString().Trim('"'));
                        }
                    }
                }

                // A nil table leaves the working copy and the cache untouched.
                _flowDocument = null;
                _documentXmlWork = documentXml;
            }
        }

        [MoonSharpVisible(true)]
        public void Print()
        {
            DispatcherHelper.Run(() =>
            {
                if (_documentXmlWork.IsNullOrWhiteSpace())
                    throw new System.Exception("print function (print object): document XML is not defined.");

                try
                {
                    // The FlowDocument cast sits inside the try, so a root element of another type
                    // also gives the parse error message.
                    if (_flowDocument == null)
                        _flowDocument = (FlowDocument)(XamlReader.Parse(_documentXmlWork));
                }
                catch (System.Exception)
                {
                    throw new System.Exception("print function (print object): unable to load and parse document XML.");
                }

                var idocument = (IDocumentPaginatorSource)_flowDocument;

                if (_printDialog == null)
                {
                    _printDialog = new PrintDialog();
                    if (!PrinterName.IsNullOrWhiteSpace())
                        _printDialog.PrintQueue = new System.Printing.LocalPrintServer().GetPrintQueue(PrinterName);
                }

                // Orientation is applied on every print, so changing Landscape between prints
                // takes effect even with the reused dialog.
                _printDialog.PrintTicket.PageOrientation = Landscape
                    ? System.Printing.PageOrientation.Landscape
                    : System.Printing.PageOrientation.Portrait;

                // Prints straight to the dialog's queue without showing the dialog.
                _printDialog.PrintDocument(idocument.DocumentPaginator, "Obdenix printing");
            });
        }
    }
}
