/*
 * Collection of Beckhoff programs, with lookup by name and a clone that copies each program.
 */
namespace Obdenix.Designer.DataModels {
    public class BeckhoffProgramInfoCollection : InfoObjectCollection<BeckhoffProgramInfo> {

        #region Property

        /// <summary>
        /// Finds a program by its Name through GetByStringSelector.
        /// </summary>
        public BeckhoffProgramInfo this[string name] => GetByStringSelector(name, s => s.Name);

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            var list = new BeckhoffProgramInfoCollection();
            foreach(var prog in this) {
                list.Add(prog.Clone() as BeckhoffProgramInfo);
            }
            return list;
        }
        #endregion
    }
}
