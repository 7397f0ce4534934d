namespace FenneNix
{
    /// <summary>
    /// Load and save go through IntegrationRef.
    /// </summary>
    public interface ISyncedDoc
    {
        //properties to control load and save 3rd party acccounting records
        DocExternalRef IntegrationRef { get; set; }
    }
}
