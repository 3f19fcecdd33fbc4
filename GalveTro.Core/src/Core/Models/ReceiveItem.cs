/*
 * Holds a list of goods receiving items, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class ReceiveItem
    {
        public ObservableCollection<GoodsReceivingItem> GoodsReceivingItems { get; set; } = new ObservableCollection<GoodsReceivingItem>();
        public string Error { get; set; }
    }
}
