namespace FenneNix
{
    /// <summary>
    /// Rolling is 0, so an unset option reads as Rolling.
    /// </summary>
    public enum HistoricalOptionEnum
    {
		/// <summary>
		/// Rolling = Shows sales for the last (xxx) months
		///	Comparative = Shows sales for the same (xxx) month but the historical years
		/// </summary>
        Rolling = 0,
        Comparative = 1
    }
}
