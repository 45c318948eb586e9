/*
 * Computes the ground distance in metres between two latitude/longitude pairs given in degrees.
 * VincentyDistance maps each latitude onto a reduced latitude, refines the longitude difference on
 * an auxiliary sphere until it stops changing, then turns the resulting arc into metres with
 * series corrections; only the shared constants are kept, no state.
 */
namespace BeltaBex.AvaloniaUtils;

/// <summary>
/// Ground distances between geographic points, in metres.
/// </summary>
public static class ComputeDistance
{
    private const double SemiMajorAxis = 6378137.0;            // WGS-84 a
    private const double Flattening = 1 / 298.257223563;        // WGS-84 f
    /// <summary>
    /// The polar radius, about 6356752.3 m.
    /// </summary>
    private const double SemiMinorAxis = (1 - Flattening) * SemiMajorAxis;

    /// <summary>
    /// Distance on the WGS-84 ellipsoid by Vincenty's inverse formula; the arguments are in
    /// degrees, latitude before longitude.
    /// </summary>
    public static double VincentyDistance(double latitude1, double longitude1, double latitude2, double longitude2)
    {
        var l = ToRadians(longitude2 - longitude1);
        // Reduced latitude: tan u = (1 - f) tan latitude.
        var u1 = Math.Atan((1 - Flattening) * Math.Tan(ToRadians(latitude1)));
        var u2 = Math.Atan((1 - Flattening) * Math.Tan(ToRadians(latitude2)));
        double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1), sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);

        var lambda = l;
        double sinSigma, cosSigma, sigma, cosSqAlpha, cos2SigmaM;
        // The loop ends when lambda changes by less than 1e-12 radians or after 200 passes,
        // whichever comes first.
        var iterations = 0;
        double previousLambda;
        do
        {
            double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
            sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinLambda, 2) +
                                 Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, 2));
            // Identical coordinates make sinSigma exactly 0, so the loop stops before sinAlpha
            // divides by it.
            if (sinSigma == 0)
                return 0; // same point

            cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
            sigma = Math.Atan2(sinSigma, cosSigma);
            var sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
            cosSqAlpha = 1 - sinAlpha * sinAlpha;
            // cosSqAlpha is 0 only for a path along the equator, so the division is skipped there.
            cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0; // equatorial line
            var c = Flattening / 16 * cosSqAlpha * (4 + Flattening * (4 - 3 * cosSqAlpha));
            previousLambda = lambda;
            lambda = l + (1 - c) * Flattening * sinAlpha *
                     (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
        } while (Math.Abs(lambda - previousLambda) > 1e-12 && ++iterations < 200);

        // The squared second eccentricity term, cos²α (a² - b²) / b².
        var uSq = cosSqAlpha * (SemiMajorAxis * SemiMajorAxis - SemiMinorAxis * SemiMinorAxis) / (SemiMinorAxis * SemiMinorAxis);
        var a = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
        var b = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
        var deltaSigma = b * sinSigma * (cos2SigmaM + b / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM) -
                                                             b / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) *
                                                             (-3 + 4 * cos2SigmaM * cos2SigmaM)));
        // The arc sigma, corrected by deltaSigma and scaled by b·A.
        return SemiMinorAxis * a * (sigma - deltaSigma);
    }

    /// <summary>
    /// For example, 180 degrees gives π.
    /// </summary>
    private static double ToRadians(double degrees) => degrees * Math.PI / 180;
}
