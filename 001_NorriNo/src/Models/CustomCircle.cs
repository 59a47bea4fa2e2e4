/*
 * A map position paired with a radius for one circle.
 */
using Xamarin.Forms.Maps;

namespace NorriNo.Models
{
    public class CustomCircle
    {
        public Position Position { get; set; }
        public double Radius { get; set; }
    }
}
