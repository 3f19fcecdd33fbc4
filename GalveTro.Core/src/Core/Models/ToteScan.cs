/*
 * Holds one string field, named tote in lower case.
 */
namespace GalveTro.Core.Models
{
    public class ToteScan
    {
        public string tote { get; set; }
    }
}
