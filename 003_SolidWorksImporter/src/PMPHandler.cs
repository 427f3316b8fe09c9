namespace SolidWorksImporter
{
    /// <summary>
    /// The handler that a property manager page hands to the CAD host, kept in UserPMPage.handler.
    /// </summary>
    public class PMPHandler
    {
    }
}
