/*
 * Map subclass that holds a settable list of CustomCircle items.
 */
using System.Collections.Generic;
using NorriNo.Models;
using Xamarin.Forms.Maps;

namespace NorriNo.Controls
{
    public class VCMap : Map
    {
        /// <summary>
        /// Starts as an empty list; it is null only if a caller assigns null.
        /// </summary>
        public List<CustomCircle> Circles { get; set; } = new List<CustomCircle>();

        public VCMap()
        {

        }
    }
}
