using Obdenix.Designer.ConnectionManager;
using License = Obdenix.Runtime.License;
namespace Obdenix.Designer.DataModels
{
  using ConnectionManager;
  using Core;
  using Helpers;
  using Newtonsoft.Json;
  using System.Collections.Generic;
  using System.Data;
  using System.Xml;

  /// <summary>
  /// OdbcListElementInfo is the base class for all lists based on ODBC sources.
  /// </summary>
  internal abstract class OdbcListElementInfo : ReloadableListElementInfo
  {
    private string _statement;

    public OdbcListElementInfo()
        : this(null)
    {
    }

    public OdbcListElementInfo(string name)
      : base(name)
    {
      Licenses = new[] { License.Professional, License.Enterprise, License.Community };
    }

    /// <summary>
    /// Gets or sets the SQL statement of the list element.
    /// </summary>
    /// <value>The SQL statement.</value>
    public string Statement
    {
      get => _statement;
      // A null statement is stored as an empty string, so the getter never returns null once a
      // value has been set.
      set => SetProperty(value ?? string.Empty, ref _statement);
    }

    /// <summary>
    /// Gets or sets the connection information.
    /// </summary>
    [JsonIgnore]
    public new OdbcConnectionInfo Connection
    {
      // The cast yields null when the base connection is not an ODBC connection, rather than
      // throwing.
      get => base.Connection as OdbcConnectionInfo;
      set => base.Connection = value;
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      // Only the statement is copied here; the connection and the other base state are copied by
      // the base class.
      return base.CloneProperties(clone.As<OdbcListElementInfo>(c => { c.Statement = Statement; }));
    }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    /// <param name="messages">The collection of validation results.</param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);

      // An empty or whitespace-only statement is an error, because there would be nothing to send
      // to the data source.
      if (Statement.IsNullOrWhiteSpace())
      {
        messages.AddError(ResourcesHelper.GetValue("OdbcListElementInfo_NoStatementSpecified"));
      }
    }

    /// <summary>
    /// Returns true when the given data element is used within this list element.
    /// </summary>
    /// <param name="element">The data element.</param>
    /// <returns><c>true</c> when the given data element is used.</returns>
    public override bool IsDataElementUsed(DataElementInfo element)
    {
      // A data element counts as used only when its name appears as a parameter inside the
      // statement text.
      return BindingHelper.ContainsElementNameInParameterizedText(Statement, element.Name);
    }

    /// <summary>
    /// Returns a list of data element references in this list element.
    /// </summary>
    /// <returns>A list of names.</returns>
    public override IList<string> GetDataElementReferences()
    {
      return BindingHelper.GetDataElementReferencesInParameterizedText(Statement);
    }

    /// <summary>
    /// Updates the data element references.
    /// </summary>
    /// <param name="oldName">The old name of the data element.</param>
    /// <param name="newName">The new name of the data element.</param>
    public override void UpdateDataElementReferences(string oldName, string newName)
    {
      // The statement is reassigned only when the helper reports a change, so an unaffected list
      // is not marked as modified.
      if (BindingHelper.TryUpdateElementNameInParameterizedText(Statement, oldName, newName, out var newStatement))
      {
        Statement = newStatement;
      }
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
      base.WriteXmlAttributesForStartElement(writer);
    }

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected override void WriteXmlElements(XmlTextWriter writer)
    {
      base.WriteXmlElements(writer);

      // The statement is written after the base elements, so readers of this XML should expect it
      // last.
      writer.WriteElementString("Statement", Statement);
    }

    /// <summary>
    /// Gets the table data.
    /// </summary>
    /// <param name="credentialSet">The credential set.</param>
    /// <returns>The table data.</returns>
    public abstract DataTable GetData(OdbcConnectionInfo credentialSet);

    /// <summary>
    /// {@inheritDoc}
    /// </summary>
    protected abstract override object CloneOverride();
  }
}
