/*
 * Reads and writes one drive's scope settings through the parameter service, with each property
 * mapped to a parameter tag and values carried as text. Most getters query the drive on every
 * read. Changing the channel count, time tick, trigger mode or fast-rate flag recomputes the
 * sampling number and SampleRateInMs. Changing the channel count also rebuilds the list of allowed
 * trigger sources. The constructor writes a sample count of 4096 to the drive and then computes
 * the rate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Net;


using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
    public class ScopeSamplingAndTriggerManager : IScopeSamplingAndTriggerManager
    {
        /// <summary>
        /// Parameter tags passed to the parameter service; each property below reads or writes one
        /// of them.
        /// </summary>
        private long SCOPE_TIME_TICK = 1170;
        private long STACK_FREQUENCY = 412;
        private long SCOPE_SAMPLING_NUMBER = 1172;
        private long SCOPE_NO_CHANNELS = 1146;
        private long SCOPE_SAMPLE_NOS = 1171;
        private long SCOPE_MODE = 1165;
        private long SCOPE_TRIGGER_SOURCE = 1166;
        private long SCOPE_TRIGGER_DIRECTION = 1167;
        private long SCOPE_TRIGGER_LEVEL = 1168;
        private long SCOPE_TRIGGER_OFFSET = 1169;

        private IPAddress parentDriveIpAddress;
        private IDriveParameterService1 parameterSvc;

        /// <summary>
        /// Refreshed on every NoOfChannels read.
        /// </summary>
        private uint numberOfChannels;
        private bool useFastSampleRate = false;
        /// <summary>
        /// Allowed trigger sources, 1 up to the channel count. The list is built on first use and
        /// rebuilt when the channel count is set.
        /// </summary>
        private List<uint> triggerSourceNumbers = new List<uint>();

        #region --- Public properties ---

        public uint NoOfChannels
        {
            get
            {
                // TryParse sets the count to 0 on text that is not a number, so this getter
                // returns 0 instead of throwing, unlike the getters that use Parse.
                UInt32.TryParse(GetParameterValue(parentDriveIpAddress, SCOPE_NO_CHANNELS), out numberOfChannels);
                return numberOfChannels;
            }

            set
            {
                // Both the sample rate and the trigger source list depend on the channel count, so
                // both are recomputed after the write.
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_NO_CHANNELS, value.ToString());
                CalculateSampleRate();
                SetupTriggerSourceNumbers();
            }
        }

        public uint SampleNumber
        {
            // Parse throws FormatException if the drive returns text that is not a number.
            get { return UInt32.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_SAMPLE_NOS)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_SAMPLE_NOS, value.ToString()); }
        }

        public uint SamplingNumber
        {
            get { return UInt32.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_SAMPLING_NUMBER)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_SAMPLING_NUMBER, value.ToString()); }
        }

        /// <summary>
        /// Never read from the drive. Only CalculateSampleRate sets it.
        /// </summary>
        public decimal SampleRateInMs
        {
            get; private set;
        }

        /// <summary>
        /// Any failure, whether in the query or the parse, gives zero.
        /// </summary>
        public decimal StackFrequencykHz
        {
            get
            {
                try
                {
                    string frequency = GetParameterValue(parentDriveIpAddress, STACK_FREQUENCY);
                    return decimal.Parse(frequency);
                }
                catch { return decimal.Zero; }
            }
        }

        /// <summary>
        /// Falls back to MilliSecond when the drive text does not match a member name.
        /// </summary>
        public TimeTickEnum TimeTick
        {
            get { return ParseEnum<TimeTickEnum>(parentDriveIpAddress, SCOPE_TIME_TICK, TimeTickEnum.MilliSecond); }
            set
            {
                // The enum is written as its numeric value, while the getter parses the returned
                // text by name.
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TIME_TICK, ((UInt32)value).ToString());
                CalculateSampleRate();
            }
        }

        public TriggerModeEnum TriggerMode
        {
            get { return ParseEnum<TriggerModeEnum>(parentDriveIpAddress, SCOPE_MODE, TriggerModeEnum.Free_Run); }
            // After writing, the mode is read back from the drive. If it is free run, the time
            // tick is forced to milliseconds; that setter itself recomputes the rate, and the rate
            // is computed once more afterwards.
            set
            {
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_MODE, ((UInt32)value).ToString());
                if (TriggerMode == TriggerModeEnum.Free_Run)
                    TimeTick = TimeTickEnum.MilliSecond;
                CalculateSampleRate();
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get { return ParseEnum<TriggerDirectionEnum>(parentDriveIpAddress, SCOPE_TRIGGER_DIRECTION, TriggerDirectionEnum.Auto); }
            set
            {
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_DIRECTION, ((UInt32)value).ToString());
            }
        }

        public float TriggerLevel
        {
            get { return Single.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_LEVEL)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_LEVEL, value.ToString()); }
        }

        public uint TriggerOffset
        {
            get { return UInt32.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_OFFSET)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_OFFSET, value.ToString()); }
        }

        public uint TriggerSource
        {
            get { return UInt32.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_SOURCE)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_SOURCE, value.ToString()); }
        }

        /// <summary>
        /// The list is built lazily, on the first read while it is still empty.
        /// </summary>
        public List<uint> TriggerSourceNumbers
        {
            get
            {
                if (triggerSourceNumbers.Count == 0)
                    SetupTriggerSourceNumbers();
                return triggerSourceNumbers;
            }
        }

        /// <summary>
        /// Kept locally, not sent to the drive; changing it recomputes the rate.
        /// </summary>
        public bool UseFastSampleRate
        {
            get { return useFastSampleRate; }
            set { useFastSampleRate = value; CalculateSampleRate(); }
        }

        #endregion

        #region --- Construction ---

        public ScopeSamplingAndTriggerManager(IPAddress parentDriveIpAddress, IDriveParameterService1 parameterSvc)
        {
            this.parentDriveIpAddress = parentDriveIpAddress;
            this.parameterSvc = parameterSvc;
            // This write reaches the drive right away.
            this.SampleNumber = 4096;
            CalculateSampleRate();
        }

        #endregion

        #region --- Private methods ---

        /// <summary>
        /// Example: free run, not fast, millisecond tick, 5 channels gives a sampling number of 3
        /// and SampleRateInMs 3. Channel counts outside 1–7, or a tick other than milliseconds in
        /// free run, leave the drive's sampling number as it was. When triggered, the sampling
        /// number is 1 and the rate is 1 ms on a millisecond tick, otherwise 1 divided by the stack
        /// frequency: 8 kHz gives 0.125 ms. Any exception, including division by a zero frequency,
        /// is swallowed and leaves SampleRateInMs at its previous value.
        /// </summary>
        private void CalculateSampleRate()
        {
            try
            {
                if (TriggerMode == TriggerModeEnum.Free_Run)
                {
                    if (UseFastSampleRate)
                        this.SamplingNumber = 1;
                    else
                    {
                        if (TimeTick == TimeTickEnum.MilliSecond)
                        {
                            switch (NoOfChannels)
                            {
                                case 1:
                                case 2:
                                    SamplingNumber = 1;
                                    break;
                                case 3:
                                case 4:
                                    SamplingNumber = 2;
                                    break;
                                case 5:
                                case 6:
                                    SamplingNumber = 3;
                                    break;
                                case 7:
                                    SamplingNumber = 4;
                                    break;
                            }
                        }
                    }
                    // Reads the sampling number back from the drive, so the rate matches whatever
                    // the drive now holds.
                    SampleRateInMs = SamplingNumber;
                }
                else
                {
                    SamplingNumber = 1;
                    if (TimeTick == TimeTickEnum.MilliSecond)
                        SampleRateInMs = SamplingNumber;
                    else
                        SampleRateInMs = SamplingNumber / StackFrequencykHz;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Returns only the Value text of the parameter info.
        /// </summary>
        private string GetParameterValue(IPAddress ipAddress, long tag)
        {
            return parameterSvc.GetParameterValueInfo(ipAddress, tag).Value;
        }

        // Service functions
        private T ParseEnum<T>(IPAddress ipAddress, long tag, T failValue)
        {
            try
            {
                string valueStr = parameterSvc.GetParameterValueInfo(ipAddress, tag).Value;
                // Drive text such as "Free Run" becomes "Free_Run" to match the enum member name.
                // Enum.Parse is case-sensitive here, and numeric text is also accepted.
                valueStr = valueStr.Replace(" ", "_");  // Replace space with underscore.
                return (T)Enum.Parse(typeof(T), valueStr);
            }
            catch { return failValue; }
        }

        /// <summary>
        /// Re-reads the channel count from the drive on each loop test. With 4 channels the list is
        /// 1, 2, 3, 4, and a current trigger source of 6 is reset to 1. With 0 channels the list is
        /// empty and any source above 0 is reset to 1.
        /// </summary>
        private void SetupTriggerSourceNumbers()
        {
            triggerSourceNumbers.Clear();
            for (uint i = 1; i <= NoOfChannels; i++)
            {
                triggerSourceNumbers.Add(i);
            }

            if (TriggerSource > NoOfChannels)
                TriggerSource = 1;
        }

        #endregion
    }

}
