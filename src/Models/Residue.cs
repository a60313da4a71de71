/*
 * A residue type: a numeric id and its display name.
 */
namespace DrameNex.Models
{
    public class Residue
    {
        public int ResidueId { get; set; }
        public string ResidueName { get; set; }
    }
}
