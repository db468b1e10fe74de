/*
 * Edits the list of chart series behind a binding string. The constructor turns the parsed
 * bindings into series, the dialog adds or removes entries, and CreateBindingString writes them
 * back into BindingString, which stays null until that call.
 */
using Microsoft.Win32;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.ViewModels
{
  class SelectChartSeriesDialogViewModel : ViewModelBase
  {
    public string BindingString { get; protected set; }
    public ObservableCollection<ChartSerie> Series { get; protected set; }

    public SelectChartSeriesDialogViewModel(string bindingString)
    {
      var bindings = DesignerBinding.ParseMultiple(bindingString);
      var serie = new ObservableCollection<ChartSerie>();
      if (bindings != null)
      {
        foreach (var binding in bindings)
        {
          // Only bindings whose Extra is a string list become series, taking the title, display
          // member and value member from its first three items.
          if (binding.Extra is IList<string> extra)
          {
            serie.Add(new ChartSerie()
            {
              List = binding.ElementName,
              Title = extra[0],
              DisplayMember = extra[1],
              ValueMember = extra[2]
            });
          }
        }
      }

      Series = serie;
      BindingString = null;
    }

    public void AddSerie(ChartSerie serie)
    {
      if (serie != null)
      {
        Series.Add(serie);
      }
    }

    public void DeleteSerie(ChartSerie serie)
    {
      if (serie != null)
      {
        Series.Remove(serie);
      }
    }

    public void CreateBindingString()
    {
      var sb = new StringBuilder();
      if (Series != null && Series.Count > 0)
      {
        // Example: series A/T1/D1/V1 and B/T2/D2/V2 produce {#A,T1,D1,V1;B,T2,D2,V2}, and with no
        // series BindingString becomes an empty string. Only the title passes through EncodeComma.
        sb.Append("{#");
        var i = 0;
        foreach (var serie in Series)
        {
          sb.Append(serie.List).Append(",").Append(BindingHelper.EncodeComma(serie.Title)).Append(",").Append(serie.DisplayMember).Append(",").Append(serie.ValueMember);
          // Semicolons go between series only, never after the last one.
          if (i++ < Series.Count - 1) { sb.Append(";"); }
        }
        sb.Append("}");
      }
      BindingString = sb.ToString();
    }

  }
}
