// Stand-in for the Innovative.SolarCalculator package (not served here): computes the sun's times
// for a date and a position with the usual solar-position equations (declination, equation of time).
namespace Innovative.SolarCalculator;

public class SolarTimes
{
    private readonly DateTime _date;
    private readonly double _latitude;
    private readonly double _longitude;

    public SolarTimes(DateTime forDate, double latitude, double longitude)
    {
        _date = forDate.Date;
        _latitude = latitude;
        _longitude = longitude;
    }

    public DateTime DawnAstronomical => Event(108, true);
    public DateTime DuskAstronomical => Event(108, false);
    public DateTime DawnNautical => Event(102, true);
    public DateTime DuskNautical => Event(102, false);
    public DateTime DawnCivil => Event(96, true);
    public DateTime DuskCivil => Event(96, false);
    public DateTime Sunrise => Event(90.833, true);
    public DateTime Sunset => Event(90.833, false);

    /// <summary>
    /// The UTC time at which the sun's zenith reaches the given angle in the morning or evening,
    /// returned as local time; where it never does (polar day or night), solar noon.
    /// </summary>
    private DateTime Event(double zenith, bool morning)
    {
        var gamma = 2 * Math.PI / 365 * (_date.DayOfYear - 1);
        var eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
                               - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
        var decl = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
                   - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
                   - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
        var lat = _latitude * Math.PI / 180;
        var cosHa = Math.Cos(zenith * Math.PI / 180) / (Math.Cos(lat) * Math.Cos(decl)) - Math.Tan(lat) * Math.Tan(decl);
        var ha = Math.Abs(cosHa) > 1 ? 0 : Math.Acos(cosHa) * 180 / Math.PI;
        var minutes = 720 - 4 * (_longitude + (morning ? ha : -ha)) - eqTime;
        return DateTime.SpecifyKind(_date, DateTimeKind.Utc).AddMinutes(minutes).ToLocalTime();
    }
}
