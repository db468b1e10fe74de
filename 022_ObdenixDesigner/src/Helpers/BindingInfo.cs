/*
 * Pairs a WPF binding with its source object and the related DesignerBinding; the parameterless
 * constructor leaves all three null.
 */
using System.Windows.Data;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Helpers;

internal class BindingInfo
{
	public BindingBase Binding { get; }

	public object Source { get; }

	public DesignerBinding DesignerBinding { get; }

	public BindingInfo()
	{
	}

	public BindingInfo(BindingBase binding, object source, DesignerBinding designerBinding)
	{
		Binding = binding;
		Source = source;
		DesignerBinding = designerBinding;
	}
}
