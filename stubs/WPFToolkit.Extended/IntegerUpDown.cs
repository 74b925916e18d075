// A small stand-in for the Extended WPF Toolkit's IntegerUpDown, with only the members
// ChargeMaster calls.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }

        protected override int Step(int value, bool up)
        {
            return up ? value + Increment : value - Increment;
        }
    }
}
