
/*
 * Abstract base for blocks whose LIST field must name one of a known set of lists, with subclasses
 * supplying that set through Lists.
 */
namespace Obdenix.BuildingBlocks
{
    public abstract class ListBlock : Block
    {
        protected string[] Lists { get; set; }

        public ListBlock(Workspace workspace, string typeName, string id) :
             base(workspace, typeName, id)
        {
        }

        public ListBlock(Workspace workspace, string typeName, string id, string data) :
            base(workspace, typeName, id, data)
        {
        }

        public ListBlock(Workspace workspace, string typeName, string id, string data, string state) :
             base(workspace, typeName, id, data, state)
        {
        }

        protected override bool ValidateCore()
        {
            // Validity depends only on ValidationHelper checking the LIST field value against
            // Lists, so a subclass that leaves Lists unset passes null here.
            return ValidationHelper.IsListValid((string)GetFieldValue("LIST"), Lists);
        }
    }
}
