/*
 * One OData entity set: its name and the collection of properties it exposes, shown by name in the
 * debugger.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
  [System.Diagnostics.DebuggerDisplay("{Name}")]
  public class ODataEntitySetInfo : InfoObject
  {
    #region Properties

    private string _name;
    public string Name
    {
      get { return this._name; }
      set { SetProperty(value, ref this._name); }
    }

    private Obdenix.Designer.DataModels.Data.OData.ODataEntityPropertyInfoCollection _entityProperties;
    public Obdenix.Designer.DataModels.Data.OData.ODataEntityPropertyInfoCollection EntityProperties
    {
      get { return this._entityProperties; }
      set { SetProperty(value, ref this._entityProperties); }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Assigns the field directly instead of using SetProperty, so a new instance starts with an
    /// empty property collection.
    /// </summary>
    public ODataEntitySetInfo()
    {
      this._entityProperties = new Data.OData.ODataEntityPropertyInfoCollection();
    }

    #endregion

    #region Cloneable

    /// <summary>
    /// The clone gets the same EntityProperties collection instance, so changes to its entries show
    /// in both.
    /// </summary>
    protected override object CloneOverride()
    {
      return new ODataEntitySetInfo()
      {
        Name = Name,
        EntityProperties = EntityProperties
      };
    }

    #endregion

  }
}
