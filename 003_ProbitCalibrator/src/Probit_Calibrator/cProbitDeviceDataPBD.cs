/*
 * Keeps a local copy of one device's values and keeps it in step with the device through a
 * cProbitAPI link. The values are the transmitter voltage, the receiver level, the analog input on
 * DALI bus index 255, and that input's min/max calibration references. Read and the Get/Set
 * helpers send requests through m_probit_api, each first setting the frame ID to
 * cCalibration.CURRENT_FRAME_ID. Value lists handed to UpdateDeviceValues are decoded into the
 * fields under m_device_data_change_lock. The properties expose the stored values, and setting the
 * voltage both sends it and stores it.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using ProbitConstants.Probit.Defines;
using SupportLibrary.Numbers;
using SupportLibrary.Enum;
using SupportLibrary.List;
using GalvoDex;

namespace Probit_Calibrator
{
    class cProbitDeviceDataPBD
    {
        //*** Constants ***
        public const int MIN_MAX = 2;
        /// <summary>
        /// MIN and MAX are the indexes into analog_in_reference_dali_bus, and they are also the low
        /// byte of the calibration parameter built in Read.
        /// </summary>
        public const ushort MIN = 0;
        public const ushort MAX = 1;
        /// <summary>
        /// Bus 255 is the only bus whose analog values UpdateDeviceValues stores; entries for any
        /// other bus are ignored. It is also the high byte of the calibration parameter.
        /// </summary>
        public const int ANA_IN_DALI_BUS_INDEX = 255;

        //*** Data of device (PBD) ***
        public double      current_transmitter_voltage_level;
        /// <summary>
        /// Indexed by MIN and MAX and filled only from CALIBRATION entries; Reset leaves it
        /// unchanged.
        /// </summary>
        public ushort[]    analog_in_reference_dali_bus = new ushort[ MIN_MAX ];
        public bool        analog_in_dali_bus_is_new = false;
        public ushort      analog_in_dali_bus = 0;
        public bool        current_receiver_level = false;

        //*** Locks ***
        internal object m_device_data_change_lock = new object();

        //*** link to Probit API ***
        internal cProbitAPI m_probit_api = null;

        //*** methods ***
        internal void Reset()
        {
            // Restores the defaults, with the voltage set to 16.0; the calibration reference array
            // is not cleared.
            lock( m_device_data_change_lock )
            {
                current_transmitter_voltage_level = 16.0;
                analog_in_dali_bus_is_new = false;
                analog_in_dali_bus = 0;
                current_receiver_level = false;
            }
        }

        /// <summary>
        /// Returns true once any entry passes IsValid and has one of the four handled categories,
        /// even if its ID matches no case and no field changes. A null or empty list, or one with
        /// only invalid entries, returns false.
        /// </summary>
        internal bool UpdateDeviceValues( List< cDeviceData > device_data_values )
        {
            bool new_device_data_values = false;

            if( device_data_values != null )
            {
                lock( m_device_data_change_lock )
                {
                    foreach( cDeviceData device_data in device_data_values )
                    {
                        // Invalid entries are skipped and do not affect the return value.
                        if( cDeviceDataEnums.IsValid( device_data ) )
                        {
                            switch( device_data.m_data_type.m_category )
                            {
                                // READ_WRITE entries change no field, but they still make the
                                // method return true.
                                case cDeviceDataEnums.eDeviceDataCategory.READ_WRITE:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_ReadWrite id = cEnum.GetEnum< cDeviceDataEnums.eDeviceDataID_ReadWrite >( device_data.m_data_type.m_id, ( cDeviceDataEnums.eDeviceDataID_ReadWrite ) 65535 );

                                        new_device_data_values = true;
                                    }
                                    break;

                                case cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_WriteOnly id = cEnum.GetEnum< cDeviceDataEnums.eDeviceDataID_WriteOnly >( device_data.m_data_type.m_id, ( cDeviceDataEnums.eDeviceDataID_WriteOnly ) 65535 );

                                        switch( id )
                                        {
                                            // The first value must be a cVoltage; any other type
                                            // makes the cast throw and stops the loop while the
                                            // lock is released.
                                            case cDeviceDataEnums.eDeviceDataID_WriteOnly.DALI_COMMAND:
                                                {
                                                    // Transmitter voltage level
                                                    current_transmitter_voltage_level = ( ( cVoltage ) device_data.m_values[ 0 ] ).Voltage;
                                                }
                                                break;
                                        }

                                        new_device_data_values = true;
                                    }
                                    break;

                                case cDeviceDataEnums.eDeviceDataCategory.READ_ONLY:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_ReadOnly id = cEnum.GetEnum< cDeviceDataEnums.eDeviceDataID_ReadOnly >( device_data.m_data_type.m_id, ( cDeviceDataEnums.eDeviceDataID_ReadOnly ) 65535 );

                                        switch( id )
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.ANALOG_IN_DALI_BUS:
                                                {
                                                    // The bus index is carried in the low byte of the
                                                    // parameters. Read requests this ID with 0x01FF,
                                                    // whose low byte 0xFF equals ANA_IN_DALI_BUS_INDEX.
                                                    byte dali_bus  = ( byte ) ( device_data.m_data_type.m_parameters & 0xFF );
                                                    // The flag is cast before the bus check, so the
                                                    // first value must be a cBool even for buses that
                                                    // are then ignored.
                                                    bool is_new = ( ( cBool ) device_data.m_values[ 0 ] ).m_value;
                                                    if( dali_bus == ANA_IN_DALI_BUS_INDEX )
                                                    {
                                                        analog_in_dali_bus_is_new = is_new;
                                                        // The second value carries the analog reading
                                                        // itself.
                                                        analog_in_dali_bus = ( ( cUShort ) device_data.m_values[ 1 ] ).m_value;
                                                    }
                                                }
                                                break;

                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.RECEIVER_LEVEL_STATUS:
                                                {
                                                    // Receiver level
                                                    current_receiver_level = ( ( cBool ) device_data.m_values[ 0 ] ).m_value;
                                                }
                                                break;
                                        }

                                        new_device_data_values = true;
                                    }
                                    break;

                                case cDeviceDataEnums.eDeviceDataCategory.CALIBRATION:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_Calibration id = cEnum.GetEnum< cDeviceDataEnums.eDeviceDataID_Calibration >( device_data.m_data_type.m_id, ( cDeviceDataEnums.eDeviceDataID_Calibration ) 65535 );

                                        switch( id )
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_IN_DALI_BUS_LEVEL_UINT16:
                                                {
                                                    // Calibration parameter layout: the low byte selects
                                                    // MIN or MAX and the high byte gives the bus. For
                                                    // example, 0xFF01 gives min_max 1 and dali_bus 255,
                                                    // so the value lands in
                                                    // analog_in_reference_dali_bus[1].
                                                    byte min_max = ( byte ) ( device_data.m_data_type.m_parameters & 0xFF );

                                                    byte dali_bus = ( byte ) ( ( device_data.m_data_type.m_parameters >> 8 ) & 0xFF );

                                                    // The min_max < MIN_MAX check keeps the array index
                                                    // in range, so selector bytes of 2 or more are
                                                    // dropped.
                                                    if( ( dali_bus == ANA_IN_DALI_BUS_INDEX ) && ( min_max < MIN_MAX ) )
                                                    {
                                                        analog_in_reference_dali_bus[ min_max ] = ( ( cUShort ) device_data.m_values[ 0 ] ).m_value;
                                                    }
                                                }
                                                break;
                                        }

                                        new_device_data_values = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            
            return new_device_data_values;
        }

        /// <summary>
        /// Only sends requests; the answers reach the fields only when a value list is later passed
        /// to UpdateDeviceValues. READ_WRITE sends nothing, and an unknown category also sends
        /// nothing.
        /// </summary>
        internal void Read( cDeviceDataEnums.eDeviceDataCategory category )
        {

            if( m_probit_api != null )
            {
                switch( category )
                {
                    case cDeviceDataEnums.eDeviceDataCategory.READ_WRITE:
                        break;

                    case cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY:
                        m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                        // The request uses ID 0 with no parameter, so it is not tied to
                        // DALI_COMMAND by name.
                        m_probit_api.GetDeviceDataValue(
                            new cDeviceDataType[]{ new cDeviceDataType( category, 0, null ) }
                        );
                        break;

                    case cDeviceDataEnums.eDeviceDataCategory.READ_ONLY:
                        // reading read only values
                        m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                        // Both read-only IDs go out in one request, and RECEIVER_LEVEL_STATUS
                        // carries no parameter.
                        m_probit_api.GetDeviceDataValue(
                            new cDeviceDataType[]{ 
                                new cDeviceDataType( category, ( ushort ) cDeviceDataEnums.eDeviceDataID_ReadOnly.ANALOG_IN_DALI_BUS, ( ushort ) 0x01FF ),
                                new cDeviceDataType( category, ( ushort ) cDeviceDataEnums.eDeviceDataID_ReadOnly.RECEIVER_LEVEL_STATUS, null )
                            }
                        );
                        break;

                    case cDeviceDataEnums.eDeviceDataCategory.CALIBRATION:
                        // reading calibration values
                        m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                        // The parameters 0xFF00 and 0xFF01 are (255 << 8) plus MIN or MAX, which
                        // matches the layout decoded in UpdateDeviceValues.
                        m_probit_api.GetDeviceDataValue(
                            new cDeviceDataType[]{ 
                                new cDeviceDataType( category, ( ushort ) cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_IN_DALI_BUS_LEVEL_UINT16, ( ushort ) ( ( ANA_IN_DALI_BUS_INDEX << 8 ) + MIN ) ),
                                new cDeviceDataType( category, ( ushort ) cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_IN_DALI_BUS_LEVEL_UINT16, ( ushort ) ( ( ANA_IN_DALI_BUS_INDEX << 8 ) + MAX ) )
                            }
                        );
                        break;
                }
            }
        }

        /// <summary>
        /// Packs all params values, in the order given, into a single cDeviceData entry and sends
        /// it as a one-element array.
        /// </summary>
        internal void SetDeviceDataValue( cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter, params object[] values )
        {
            if( m_probit_api != null )
            {
                m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                m_probit_api.SetDeviceDataValue(
                    new cDeviceData[]{ 
                        cDeviceData.CreateFromList( category, id, parameter, cList< object >.CreateList( values ) ) 
                    }
                );
            }
        }

        /// <summary>
        /// The parameter defaults to null, so the request is sent without one unless one is given.
        /// </summary>
        internal void GetDeviceDataValue( cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter = null )
        {
            if( m_probit_api != null )
            {
                m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                m_probit_api.GetDeviceDataValue(
                    new cDeviceDataType[]{ 
                        new cDeviceDataType( category, id, parameter ) 
                    }
                );
            }
        }

        /// <summary>
        /// The same as SetDeviceDataValue, but with the category fixed to CALIBRATION and exactly
        /// one value.
        /// </summary>
        internal void SetCalibrationDataValue( cDeviceDataEnums.eDeviceDataID_Calibration id, ushort? parameter, object value )
        {
            if( m_probit_api != null )
            {
                m_probit_api.SetFrameID( cCalibration.CURRENT_FRAME_ID );
                m_probit_api.SetDeviceDataValue(
                    new cDeviceData[]{ 
                        cDeviceData.CreateFromList( cDeviceDataEnums.eDeviceDataCategory.CALIBRATION, ( ushort ) id, parameter , cList< object >.CreateList( value ) ) 
                    }
                );
            }
        }

        //*** Property methods ***
        public double CurrentTransmitterVoltageLevel
        {
            get{ return current_transmitter_voltage_level; }

            // The value is rounded to two decimals before being clipped with the bounds 23.0 and
            // -6.5. The processed value is what gets sent and stored, and it is stored even when
            // m_probit_api is null and nothing is sent.
            set
            {
                double voltage = value;
                voltage = cNumbers.Round( voltage, 2 );
                voltage = cNumbers.Clip( voltage, 23.0, -6.5 );
                SetDeviceDataValue( cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY, ( ushort ) cDeviceDataEnums.eDeviceDataID_WriteOnly.DALI_COMMAND, null, voltage );
                current_transmitter_voltage_level = voltage;
            }
        }
        
        /// <summary>
        /// Returns the last reading for bus 255; analog_in_dali_bus_is_new is not cleared when this
        /// is read.
        /// </summary>
        public ushort AnalogInDALIBus
        {
            get{ return analog_in_dali_bus; }
        }

        public bool CurrentReceiverLevel
        {
            get{ return current_receiver_level; }
        }

        //*** Debug methods ***
        public override string ToString()
        {
            // Lists only the two calibration reference values, each on its own line as "[index] =
            // value" after a leading blank line.
            string result = "";

            result += "\r\n\r\nAnalog in reference DALI bus:";
            for( int i = 0; i < MIN_MAX; ++ i )
            {
                result += "\r\n[" + i + "] = " + analog_in_reference_dali_bus[ i ];
            }

            return result;
        }
    }
}
