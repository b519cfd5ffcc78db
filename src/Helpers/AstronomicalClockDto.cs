/*
 * Holds sunrise, sunset and the civil, nautical and astronomical dawn and dusk times as settable
 * DateTime properties, plus a Date and a time zone kept as a string.
 */
using System;

namespace Renravio.Core.Sub.Helpers
{
	public class AstronomicalClockDto
	{
		public DateTime AstronomicalDawn { get; set; }
		public DateTime AstronomicalDusk { get; set; }
		public DateTime CivilDawn { get; set; }
		public DateTime CivilDusk { get; set; }
		public DateTime NauticalDawn { get; set; }
		public DateTime NauticalDusk { get; set; }
		public DateTime Sunrise { get; set; }
		public DateTime Sunset { get; set; }
		public DateTime Date { get; set; }
		public string TimeZone { get; set; }
	}
}
