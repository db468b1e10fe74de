using Syncfusion.Windows.Edit;

namespace Obdenix.Designer
{
    /// <summary>
    /// The language the script editors switch to for XQL (the SAP query language of the ERP
    /// connector); XQL keywords are not case-sensitive.
    /// </summary>
    internal class XqlLanguage : ProgrammingLanguage
    {
        public XqlLanguage(EditControl control) : base(control)
        {
            Name = "XQL";
            CaseSensitive = false;
        }
    }
}
