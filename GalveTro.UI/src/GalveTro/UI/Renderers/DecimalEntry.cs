using Xamarin.Forms;

namespace GalveTro.UI.Renderers
{
    /// <summary>
    /// An Entry for numbers.
    /// </summary>
    public class DecimalEntry : Entry
    {
        public DecimalEntry()
        {
            Keyboard = Keyboard.Numeric;
        }
    }
}
