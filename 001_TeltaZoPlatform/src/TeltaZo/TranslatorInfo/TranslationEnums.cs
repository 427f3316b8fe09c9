namespace TeltaZo.TranslatorInfo
{
    /// <summary>
    /// File format an export job writes. FileTransInfo starts with STEP.
    /// </summary>
    public enum ExportType
    {
        STEP,
        IGES,
        SAT,
        RHINO
    }

    /// <summary>
    /// Where a translation job stands: every job starts Not_Started, waits as Pending, runs as
    /// Translating and ends as Success or Failed.
    /// </summary>
    public enum TranslationJobStatus
    {
        Not_Started,
        Pending,
        Translating,
        Success,
        Failed
    }
}
