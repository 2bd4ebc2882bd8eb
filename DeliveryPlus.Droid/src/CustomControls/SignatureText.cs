using System.Drawing;
using System.Globalization;
using System.Linq;

namespace DeliveryPlus.Droid.CustomControls
{
    /// <summary>
    /// The text form in which a signature pad's strokes are saved: "x,y x,y ..." per stroke,
    /// strokes separated by ';'. An empty pad gives an empty text.
    /// </summary>
    public static class SignatureText
    {
        public static string FromStrokes(PointF[][] strokes)
        {
            return string.Join(";", strokes.Select(s => string.Join(" ", s.Select(p =>
                p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)))));
        }

        public static PointF[][] ToStrokes(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new PointF[0][];
            return text.Split(';').Select(s => s.Split(' ').Select(p => p.Split(','))
                .Select(xy => new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture))).ToArray()).ToArray();
        }
    }
}
