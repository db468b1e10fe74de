/*
 * Summary text for timer script collections: 1 gives "1 timer script defined", and 3 gives "3
 * timer scripts defined".
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
  internal abstract class TimerCollectionPropertyEditorBase : 
    PropertyEditor<TimerScriptInfoCollection>,
    IPropertyEditorValueTextReplacement
  {
    public string ValueText => this.Value.Count != 1 ? $"{this.Value.Count} timer scripts defined" : "1 timer script defined";
  }
}
