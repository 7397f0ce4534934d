namespace FenneNix
{
    /// <summary>
    /// Plain holder for one tree node with its root, depth and lineage.
    /// </summary>
    public class Hierarchical
    {
        public int Id { get; set; }         // ID (e.g. category ID)
        public int ParentId { get; set; }   // ParentID (e.g. parent category ID)
        public int FatherId { get; set; }   // 0-level parent ID
        public int SubLevel { get; set; }   // Lineage (e.g. level 0, 1, 2...)
        public string Lineage { get; set; } // Lineage text
    }
}
