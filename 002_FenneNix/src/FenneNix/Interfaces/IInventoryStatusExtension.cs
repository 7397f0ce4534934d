/*
 * Adds on-order and required quantities, plus two read-only derived figures.
 */
namespace FenneNix
{
    public interface IInventoryStatusExtension
    {
        decimal OnOrder { get; set; }
        decimal Required { get; set; }
        decimal AvailableNetRequired { get; }
        decimal Deficiency { get; }
    }
}
