/*
 * Holds a list of TotePallet entries, which starts empty, and an Error text.
 */
using System.Collections.ObjectModel;

namespace GalveTro.Core.Models
{
    public class Tote
    {
        public ObservableCollection<TotePallet> Totes { get; set; } = new ObservableCollection<TotePallet>();
        public string Error { get; set; }
    }
}
