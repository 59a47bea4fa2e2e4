/*
 * A GPS fix with position, altitude, accuracy, time and any violated geofence. DistanceTo measures
 * the ellipsoidal distance in meters between two fixes, using only their latitudes and longitudes.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Location
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("altitude")]
        public double Altitude { get; set; }

        [JsonProperty("accuracy")]
        public double Accuracy { get; set; }

        [JsonProperty("gpsTime")]
        public DateTimeOffset Timestamp { get; set; }                

        [JsonProperty("violatedGeofenceGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ViolatedGeofenceGuid { get; set; }

        public double DistanceTo(Location destination)
        {
            const int MaxIterations = 20;

            // Inputs are in degrees; the formula works in radians.
            var latFrom = Latitude * Math.PI / 180.0;
            var lonFrom = Longitude * Math.PI / 180.0;
            var latTo = destination.Latitude * Math.PI / 180.0;
            var lonTo = destination.Longitude * Math.PI / 180.0;

            // WGS-84 semi-major and semi-minor axes in meters, so the result is in meters; f is
            // the flattening.
            double a = 6378137;
            double b = 6356752.3142;
            double f = (a - b) / a;
            double aSqMinusBSqOverBSq = (a * a - b * b) / (b * b);

            double L = lonTo - lonFrom;
            double A = 0D;
            // Reduced latitudes on the auxiliary sphere, as in Vincenty's inverse method.
            double U1 = Math.Atan((1.0 - f) * Math.Tan(latFrom));
            double U2 = Math.Atan((1.0 - f) * Math.Tan(latTo));

            double cosU1 = Math.Cos(U1);
            double cosU2 = Math.Cos(U2);
            double sinU1 = Math.Sin(U1);
            double sinU2 = Math.Sin(U2);
            double cosU1cosU2 = cosU1 * cosU2;
            double sinU1sinU2 = sinU1 * sinU2;

            double sigma = 0.0;
            double deltaSigma = 0.0;
            double cosSqAlpha = 0.0;
            double cos2SM = 0.0;
            double cosSigma = 0.0;
            double sinSigma = 0.0;
            double cosLambda = 0.0;
            double sinLambda = 0.0;

            double lambda = L;
            // Refines lambda, the longitude difference on the auxiliary sphere, until its relative
            // change is below 1e-12 or 20 passes are done; without convergence, as for nearly
            // antipodal points, the last pass's values are used.
            for (var iter = 0; iter < MaxIterations; iter++)
            {
                var lambdaOrig = lambda;
                cosLambda = Math.Cos(lambda);
                sinLambda = Math.Sin(lambda);
                double t1 = cosU2 * sinLambda;
                double t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                double sinSqSigma = t1 * t1 + t2 * t2;
                sinSigma = Math.Sqrt(sinSqSigma);
                cosSigma = sinU1sinU2 + (cosU1cosU2 * cosLambda);
                sigma = Math.Atan2(sinSigma, cosSigma);

                // Coincident points give sinSigma 0; the guard keeps sinAlpha at 0, sigma is 0,
                // and the distance comes out 0.
                double sinAlpha = (sinSigma == 0) ? 0.0 :
                    cosU1cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
                // Lines along the equator give cosSqAlpha 0, so cos2SM is set to 0 instead of
                // dividing by zero.
                cos2SM = (cosSqAlpha == 0) ? 0.0 :
                    cosSigma - 2.0 * sinU1sinU2 / cosSqAlpha;

                double uSquared = cosSqAlpha * aSqMinusBSqOverBSq;
                A = 1 + (uSquared / 16384.0) *
                    (4096.0 + uSquared *
                      (-768 + uSquared * (320.0 - 175.0 * uSquared)));

                double B = (uSquared / 1024.0) * (256.0 + uSquared *
                    (-128.0 + uSquared * (74.0 - 47.0 * uSquared)));

                double C = (f / 16.0) * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));

                double cos2SMSq = cos2SM * cos2SM;
                deltaSigma = B * sinSigma * (cos2SM + (B / 4.0) *
                    (cosSigma * (-1.0 + 2.0 * cos2SMSq) - (B / 6.0) * cos2SM *
                    (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SMSq)));

                lambda = L + (1.0 - C) * f * sinAlpha *
                    (sigma + C * sinSigma * (cos2SM + C * cosSigma * (-1.0 + 2.0 * cos2SM * cos2SM)));

                // With equal longitudes lambda stays 0 and this ratio is NaN, so the test fails
                // and all 20 passes run with unchanged values and the same result.
                var delta = (lambda - lambdaOrig) / lambda;
                if (Math.Abs(delta) < 1.0e-12)
                {
                    break;
                }
            }

            // Example: two points on the equator one degree apart converge to sigma = L/(1-f),
            // giving a·L ≈ 111,319 m.
            return b * A * (sigma - deltaSigma);
        }
    }
}
