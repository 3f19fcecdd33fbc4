/*
 * Holds a list of invoice items, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class PackItem
    {
        public ObservableCollection<InvoiceItem> InvoiceItems { get; set; } = new ObservableCollection<InvoiceItem>();
        public string Error { get; set; }
    }
}
