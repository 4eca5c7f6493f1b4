// Stand-in for the Paroxe SuperCalendar store asset: the Calendar component's date and the calendar a date was last picked on.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace Paroxe.SuperCalendar
{
    public class Calendar : MonoBehaviour
    {
        /// <summary>The calendar the user last picked a date on.</summary>
        public static Calendar Current;

        /// <summary>Raised when the user picks a date (the scene wires the panels' OnCalendar...Changed here).</summary>
        public UnityEvent DateChanged = new UnityEvent();

        /// <summary>A calendar opens on today; setting it from code raises no event.</summary>
        public DateTime DateTime { get; set; } = DateTime.Today;

        /// <summary>Host-facing: the user picks a date, "yyyy-MM-dd" or "yyyy-MM-dd HH:mm".</summary>
        public void Pick(string date)
        {
            DateTime = DateTime.ParseExact(date, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            Current = this;
            DateChanged.Invoke();
        }
    }
}
