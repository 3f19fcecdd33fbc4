/*
 * Holds a list of picking slip items, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class PickItem
    {
        public ObservableCollection<PickingSlipItem> PickingSlipItems { get; set; } = new ObservableCollection<PickingSlipItem>();
        public string Error { get; set; }
    }
}
