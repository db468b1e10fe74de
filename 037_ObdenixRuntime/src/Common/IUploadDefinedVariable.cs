namespace Obdenix.Common.Data
{
    /// <summary>A variable whose value can be set when a project is uploaded.</summary>
    public interface IUploadDefinedVariable
    {
        string Name { get; }

        object Value { get; }

        bool SetValueOnUpload { get; set; }
    }
}
