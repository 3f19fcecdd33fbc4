/*
 * Holds a list of picking slips, which starts empty rather than null, and an Error text.
 */
using System.Collections.ObjectModel;
using GalveTro.UI.Models;

namespace GalveTro.Core.Models
{
    public class Pick
    {
        public ObservableCollection<PickingSlip> PickingSlips { get; set; } = new ObservableCollection<PickingSlip>();
        public string Error { get; set; }
    }
}
