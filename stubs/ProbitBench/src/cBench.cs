// Stand-in for the physical side of the bench: the quantities that the instrument stand-ins measure.
// The simulated Probit device (the DUT) drives them; tests may set them directly.
namespace ProbitBench
{
    public static class cBench
    {
        /// <summary>The DUT bus: DC voltage (V) and current (A), read by the multimeter in VDC and ADC.</summary>
        public static double s_bus_voltage, s_bus_current;

        /// <summary>The AC part (RMS) of the bus voltage (V) and current (A), read in VAC and AAC.</summary>
        public static double s_bus_ac_voltage, s_bus_ac_current;

        /// <summary>The resistance (Ω) between the multimeter's leads, read in OHMS.</summary>
        public static double s_resistance = 100;

        /// <summary>The illuminance (lx) on the light meter's sensor: the DUT's lamp, lit by the power supply (cKoradDevice).</summary>
        public static double s_light;

        /// <summary>The illuminance (lx) that each watt the power supply delivers gives on the sensor.</summary>
        public const double LUX_PER_WATT = 100;

        /// <summary>The signal on the bus that the scope's probes see: a pulse train between two levels (V), with its
        /// frequency (Hz, also read by the multimeter in FREQ), duty cycle (0..1) and rise/fall time (s).</summary>
        public static double s_signal_low = 0, s_signal_high = 5, s_signal_frequency = 1000, s_signal_duty = 0.5, s_signal_edge = 1e-6;

        /// <summary>The DUT's load (Ω) on the power supply's output.</summary>
        public static double s_supply_load = 100;

        /// <summary>The signal level (V) at time t (s).</summary>
        public static double Signal(double t)
        {
            double phase = t * s_signal_frequency - System.Math.Floor(t * s_signal_frequency);
            return phase < s_signal_duty ? s_signal_high : s_signal_low;
        }
    }
}
