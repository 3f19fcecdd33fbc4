/*
 * An entry with an id, a name and whether it is active.
 */
namespace GalveTro.Core.Models
{
    public class TotePallet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
