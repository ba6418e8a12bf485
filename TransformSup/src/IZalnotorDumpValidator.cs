namespace TransformSup
{
    /// <summary>
    /// Validator of transformed structure file.
    /// </summary>
    public interface IZalnotorDumpValidator
    {
        /// <summary>
        /// Failures are expected as exceptions; TransformDump logs and ignores them.
        /// </summary>
        void Validate();
    }
}
