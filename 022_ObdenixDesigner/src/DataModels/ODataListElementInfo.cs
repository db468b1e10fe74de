/*
 * Describes an OData list data source: the available entity sets, the chosen entity set and
 * properties, the query URL and the filter text. Validate requires a chosen entity set and at
 * least one chosen property. WriteXmlElements writes the URL and the filter only when those same
 * conditions hold.
 */
using System;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data.OData;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
  [DisplayIcon("pb_datasource_odata")]
  internal class ODataListElementInfo : ResourceBasedReloadableListElementInfo
  {
    #region Properties

    private ODataEntitySetInfoCollection _entitySets;
    public ODataEntitySetInfoCollection EntitySets
    {
      get
      {
        return _entitySets;
      }
      set
      {
        SetProperty(value ?? null, ref _entitySets);
      }
    }

    private ODataEntitySetInfo _selectedEntitySet;
    public ODataEntitySetInfo SelectedEntitySet
    {
      get
      {
        return this._selectedEntitySet;
      }
      set
      {
        SetProperty(value ?? null, ref this._selectedEntitySet);
      }
    }

    private ODataEntityPropertyInfoCollection _selectedProperties;
    public ODataEntityPropertyInfoCollection SelectedProperties
    {
      get
      {
        return this._selectedProperties;
      }
      set
      {
        SetProperty(value ?? null, ref this._selectedProperties);
      }
    }

    private string _oDataQueryUrl;
    public string ODataQueryUrl
    {
      get
      {
        return _oDataQueryUrl;
      }
      // Null is stored as an empty string; FilterString below follows the same rule.
      set
      {
        SetProperty(value ?? string.Empty, ref _oDataQueryUrl);
      }
    }

    private string _filterString;
    public string FilterString
    {
      get
      {
        return _filterString;
      }
      set
      {
        SetProperty(value ?? string.Empty, ref _filterString);
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Runs the named constructor first and then creates an empty SelectedProperties. An element
    /// built through the named constructor alone starts with SelectedProperties null, which
    /// Validate reports as an error.
    /// </summary>
    public ODataListElementInfo() : this(null)
    {
      this._selectedProperties = new ODataEntityPropertyInfoCollection();
    }

    public ODataListElementInfo(string name) : base(name)
    {
      this.Licenses = new[] { License.Professional, License.Enterprise, License.Community };
    }

    #endregion

    protected override object CloneOverride()
    {
      return new ODataListElementInfo();
    }

    /// <summary>
    /// Copies references: the clone shares the entity set collection, the chosen entity set and the
    /// chosen properties collection with this object.
    /// </summary>
    protected override object CloneProperties(object clone)
    {
      return base.CloneProperties(clone.As((ODataListElementInfo c) =>
      {
        c.EntitySets = EntitySets;
        c.SelectedEntitySet = SelectedEntitySet;
        c.SelectedProperties = SelectedProperties;
        c.ODataQueryUrl = ODataQueryUrl;
        c.FilterString = FilterString;
      }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
      base.Validate(messages);
      if(SelectedEntitySet == null)
      {
        messages.AddError(ResourcesHelper.GetValue("ODataListElementInfo_EntitySetMustBeDefinedForODataList_"));
      }
      if(SelectedProperties == null || SelectedProperties.Count <= 0)
      {
        messages.AddError(ResourcesHelper.GetValue("ODataListElementInfo_EntityPropertyMustBeDefinedForODataList_"));
      }
    }

    protected override void WriteXmlElements(XmlTextWriter writer)
    {
      base.WriteXmlElements(writer);

      // Uses the same conditions as Validate; when they fail, neither the URL nor the filter is
      // written.
      if (this.SelectedEntitySet != null && this.SelectedProperties != null && this.SelectedProperties.Count > 0)
      {
        writer.WriteElementString("ODataQueryUrl", this.ODataQueryUrl);
        writer.WriteElementString("FilterString", this.FilterString);
      }
    }
  }
}
