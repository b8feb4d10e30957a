using System;

namespace FENVORIO.Models
{
    /// <summary>
    /// Represents an item in a chart with various temperature and date-time attributes.
    /// </summary>
    public class ChartItem
    {
        /// <summary>
        /// Gets or sets the date-time associated with the chart item.
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Gets or sets the set temperature.
        /// </summary>
        public float TempSet { get; set; }
        /// <summary>
        /// Gets or sets the high set temperature.
        /// </summary>
        public float TempSetHigh { get; set; }
        /// <summary>
        /// Gets or sets the input temperature.
        /// </summary>
        public float TempIn { get; set; }
        /// <summary>
        /// Gets or sets the output temperature.
        /// </summary>
        public float TempOut { get; set; }


    }

    /// <summary>
    /// Represents a detailed item in a chart with additional attributes.
    /// </summary>
    public class DetailChartItem : ChartItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether the heat is on.
        /// </summary>
        public bool HeatIsOn { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the cool is on.
        /// </summary>
        public bool CoolIsOn { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the door is opened.
        /// </summary>
        public bool DoorOpened { get; set; }
    }
}
