/*
 * Holds the settings of a Beckhoff list element: a collection of programs, the selected program,
 * and a typed view of the base connection. Validation requires a selected program that has at
 * least one variable. XML output writes the selected program's element after the base elements.
 * Clone assigns the two program values to a fresh instance.
 */
using System.ComponentModel;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Common;
using Obdenix.Common.DataReload;
using Obdenix.Designer.Properties;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels {

    [DisplayIcon("pb_datasource_beckhoff")]
    internal class BeckhoffListElementInfo : ReloadableListElementInfo {
        #region Field

        private BeckhoffProgramInfo _selectedProgram;
        private BeckhoffProgramInfoCollection _programCollection;

        #endregion

        #region Property

        public BeckhoffProgramInfoCollection ProgramCollection {
            get => _programCollection;
            set => SetProperty(value, ref _programCollection, nameof(ProgramCollection));
        }

        public BeckhoffProgramInfo SelectedProgram {
            get => _selectedProgram;
            set => SetProperty(value, ref _selectedProgram, nameof(SelectedProgram));
        }

        /// <summary>
        /// Shadows the base Connection with a typed view. The getter returns null when the base
        /// connection is of another type, and the property is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public new BeckhoffConnectionInfo Connection {
            get => base.Connection as BeckhoffConnectionInfo;
            set => base.Connection = value;
        }

        #endregion

        #region Constructor

        public BeckhoffListElementInfo() : this(null) { }

        public BeckhoffListElementInfo(string name) : base(name) {
            Licenses = new[] {License.Enterprise, License.Community };
            SetUnchanged();
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            return new BeckhoffListElementInfo();
        }

        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<BeckhoffListElementInfo>(c => {
                // The program and the collection are assigned as they are, without calling Clone
                // on them.
                c.SelectedProgram = SelectedProgram;
                c.ProgramCollection = ProgramCollection;
            }));
        }

        public override void Validate(ValidationResultCollection messages) {
            base.Validate(messages);
            // Runs both checks, so an element with no selected program gets two errors: one for
            // the program and one for the variables.
            ValidateProgramAndVariables(messages);
        }

        public void ValidateProgram(ValidationResultCollection messages) {
            if (SelectedProgram == null) {
                messages.AddError(ResourcesHelper.GetValue("EditBeckhoffDataDialog_NoProgramSelected"));
            }
        }

        /// <summary>
        /// Adds the variable error when the selected program is missing, when its variable
        /// collection is null, or when that collection is empty.
        /// </summary>
        public void ValidateProgramAndVariables(ValidationResultCollection messages) {
            ValidateProgram(messages);
            if (SelectedProgram?.BeckhoffVariableInfoCollection == null ||
                SelectedProgram?.BeckhoffVariableInfoCollection.Count == 0) {
                messages.AddError(ResourcesHelper.GetValue("EditBeckhoffDataDialog_NoVariableSelected"));
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer) {
            base.WriteXmlElements(writer);
            // Expects SelectedProgram to be set; Validate reports an error when it is not.
            SelectedProgram.ToXml(writer);
        }

        #endregion
    }
}
