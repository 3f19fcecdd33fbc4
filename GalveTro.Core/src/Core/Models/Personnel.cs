/*
 * Holds a list of staff members, which starts empty, and an Error text.
 */
using System.Collections.ObjectModel;

namespace GalveTro.Core.Models
{
    public class Personnel
    {
        public ObservableCollection<Staff> Staff { get; set; } = new ObservableCollection<Staff>();
        public string Error { get; set; }
    }
}
