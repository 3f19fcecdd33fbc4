/*
 * Holds a list of invoices, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class Pack
    {
        public ObservableCollection<Invoice> Invoices { get; set; } = new ObservableCollection<Invoice>();
        public string Error { get; set; }
    }
}
