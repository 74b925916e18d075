// A small stand-in for the Extended WPF Toolkit's DoubleUpDown, with only the members
// ChargeMaster calls.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : UpDownBase<double>
    {
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }

        protected override double Step(double value, bool up)
        {
            return up ? value + Increment : value - Increment;
        }
    }
}
