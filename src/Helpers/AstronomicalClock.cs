/*
 * Works out sun event times for one fixed date and place, shown in a chosen time zone. Each of the
 * eight time properties builds a new SolarTimes from the stored date, latitude and longitude. It
 * takes the chosen event in UTC and converts it into the stored zone, so every read recomputes and
 * nothing is cached. Dto reads all eight at once to give a snapshot with the date and zone id. All
 * state is set once in the constructor and never changes.
 */
using Innovative.SolarCalculator;
using Serilog;

namespace Renravio.Core.Sub.Helpers;

public class AstronomicalClock
{
	private readonly double _latitude;
	private readonly ILogger _logger;
	private readonly double _longitude;
	private readonly TimeZoneInfo _timezone;
	private readonly DateTime _date;

	/// <summary>
	/// True only when both coordinates are non-zero, so a place on the equator or the prime
	/// meridian (say latitude 0, longitude 10) reads as disabled.
	/// </summary>
	public bool Enabled => _latitude != 0 && _longitude != 0;

	/// <summary>
	/// Each property read here builds its own SolarTimes, so one call computes the solar position
	/// eight times.
	/// </summary>
	public AstronomicalClockDto Dto() => new()
	{
		AstronomicalDawn = AstronomicalDawn,
		AstronomicalDusk = AstronomicalDusk,
		CivilDawn = CivilDawn,
		CivilDusk = CivilDusk,
		NauticalDawn = NauticalDawn,
		NauticalDusk = NauticalDusk,
		Sunrise = Sunrise,
		Sunset = Sunset,
		Date = _date,
		TimeZone = _timezone.Id
	};

	public AstronomicalClock(double latitude, double longitude, TimeZoneInfo timezone, DateTime date)
	{
		_logger = Log.ForContext<AstronomicalClock>();
		_latitude = latitude;
		_longitude = longitude;
		_timezone = timezone;
		_date = date;
		_logger.Information("Setup Astrological Clock for {Date} with Latitude {Latitude} and Longitude {Longitude}", date,
			latitude, longitude);
	}

	public DateTime AstronomicalDawn => GetAstronomicalDawn(_date);

	/// <summary>
	/// Turning the result into UTC first gives ConvertTimeFromUtc a Utc-kind value, which it then
	/// shifts by the zone's offset for that date, daylight saving included.
	/// </summary>
	private DateTime GetAstronomicalDawn(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DawnAstronomical.ToUniversalTime(), _timezone);
	}

	public DateTime AstronomicalDusk => GetAstronomicalDusk(_date);

	private DateTime GetAstronomicalDusk(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DuskAstronomical.ToUniversalTime(), _timezone);
	}

	public DateTime CivilDawn => GetCivilDawn(_date);

	private DateTime GetCivilDawn(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DawnCivil.ToUniversalTime(), _timezone);
	}

	public DateTime CivilDusk => GetCivilDusk(_date);

	private DateTime GetCivilDusk(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DuskCivil.ToUniversalTime(), _timezone);
	}

	public DateTime NauticalDawn => GetNauticalDawn(_date);

	private DateTime GetNauticalDawn(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DawnNautical.ToUniversalTime(), _timezone);
	}

	public DateTime NauticalDusk => GetNauticalDusk(_date);

	private DateTime GetNauticalDusk(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.DuskNautical.ToUniversalTime(), _timezone);
	}

	public DateTime Sunrise => GetSunrise(_date);

	private DateTime GetSunrise(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.Sunrise.ToUniversalTime(), _timezone);
	}

	public DateTime Sunset => GetSunset(_date);

	private DateTime GetSunset(DateTime date)
	{
		var solarTimes = new SolarTimes(date, _latitude, _longitude);
		return TimeZoneInfo.ConvertTimeFromUtc(solarTimes.Sunset.ToUniversalTime(), _timezone);
	}
}
