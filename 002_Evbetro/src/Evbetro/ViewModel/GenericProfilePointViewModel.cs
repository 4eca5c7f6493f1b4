/*
 * Holds one dive profile sample (depth in DmSw units, temperature in Celsius and elapsed dive
 * time) and presents it in the metric or imperial system chosen at construction. Depth,
 * DepthNegative and Temperature are recomputed on every read by switching on UmSystemPreference
 * and calling DepthConverter or TemperatureConverter. Setting DiveTime also refreshes
 * DiveTimeFormatDT, a DateTime on today's date that carries the span's clock time.
 */
using Evbetro.Algo.Converter;
using Evbetro.Converter;
using Evbetro.Data;
using System;
using UnityEngine;

namespace Evbetro.ViewModel {
    public class GenericProfilePointViewModel {
        private TimeSpan _diveTime;
        private DateTime _diveTimeFormatDT;

        /// <summary>
        /// Delegates to the full constructor with an empty tooltip.
        /// </summary>
        public GenericProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference) : this(depth, temperature, diveTime, umPreference, string.Empty) {
        }

        public GenericProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, string toolTip) {
            DepthDmSw = depth;
            TemperatureCelsius = temperature;
            // Goes through the property setter rather than the field, so DiveTimeFormatDT is
            // filled in at construction too.
            DiveTime = diveTime;
            UmSystemPreference = umPreference;
            ToolTipText = toolTip;
        }

        public UmSystemType UmSystemPreference { get; private set; }
        public int DepthDmSw { get; private set; }
        /// <summary>
        /// An unhandled UmSystemType throws NotImplementedException on read, not at construction.
        /// </summary>
        public float Depth {
            get {
                switch (UmSystemPreference) {
                    case UmSystemType.MetricSystem:
                        return DepthConverter.DmSWToMtSw(DepthDmSw);
                    case UmSystemType.ImperialSystem:
                        return DepthConverter.DmSWToFootSw(DepthDmSw);
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }
        /// <summary>
        /// Same conversion as Depth, negated: a converted depth of 3.5 returns -3.5.
        /// </summary>
        public float DepthNegative {
            get {
                switch (UmSystemPreference) {
                    case UmSystemType.MetricSystem:
                        return DepthConverter.DmSWToMtSw(DepthDmSw) * -1;
                    case UmSystemType.ImperialSystem:
                        return DepthConverter.DmSWToFootSw(DepthDmSw) * -1;
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }
        public float TemperatureCelsius { get; private set; }
        public float Temperature {
            get {
                switch (UmSystemPreference) {
                    case UmSystemType.MetricSystem:
                        return TemperatureCelsius;
                    case UmSystemType.ImperialSystem:
                        // Only this branch converts, because the metric branch returns the stored
                        // Celsius value unchanged.
                        return TemperatureConverter.CelsiusToFahrenheit(TemperatureCelsius);
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }
        public TimeSpan DiveTime {
            get {
                return _diveTime;
            }
            set {
                _diveTime = value;
                // Only Hours, Minutes and Seconds are kept, so a span of 1 day 02:05:30.250
                // becomes today at 02:05:30. A negative span gives negative components, which
                // DateTime rejects with ArgumentOutOfRangeException.
                _diveTimeFormatDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DiveTime.Hours, DiveTime.Minutes, DiveTime.Seconds);
            }
        }
        public DateTime DiveTimeFormatDT {
            get {
                return _diveTimeFormatDT;
            }
        }
        public string ToolTipText { get; set; }

    }
}
