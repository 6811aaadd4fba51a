namespace MeasurementAPI.Global.Defines
{
    public enum eMultimeterMode
    {
        /* KEEP THIS ENUM'S INTEGER VALUE COMPLETY !!! */

        VDC,
        VAC,
        ADC,
        AAC,
        FREQUENCY,
        IMPEDANCE,
        LIGHT
    }
}
