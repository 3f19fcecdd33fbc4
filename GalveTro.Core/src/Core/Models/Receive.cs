/*
 * Holds a list of goods receivings, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class Receive
    {
        public ObservableCollection<GoodsReceiving> GoodsReceivings { get; set; } = new ObservableCollection<GoodsReceiving>();
        public string Error { get; set; }
    }
}
