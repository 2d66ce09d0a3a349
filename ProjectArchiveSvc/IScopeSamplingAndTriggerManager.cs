/*
 * One drive's scope settings: channel and sample counts, the time tick, and trigger mode,
 * direction, level, offset and source. Also holds the enums these settings take.
 */
using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// A drive's scope sampling and trigger settings, and the sample rate they give.
    /// </summary>
    public interface IScopeSamplingAndTriggerManager
    {
        uint NoOfChannels { get; set; }
        uint SampleNumber { get; set; }
        uint SamplingNumber { get; set; }
        /// <summary>
        /// Has no setter and is a decimal, so a rate in ms can carry a fraction.
        /// </summary>
        decimal SampleRateInMs { get; }
        TimeTickEnum TimeTick { get; set; }
        TriggerModeEnum TriggerMode { get; set; }
        TriggerDirectionEnum TriggerDirection { get; set; }
        float TriggerLevel { get; set; }
        uint TriggerOffset { get; set; }
        uint TriggerSource { get; set; }
        List<uint> TriggerSourceNumbers { get; }
        bool UseFastSampleRate { get; set; }
    }

    public enum TimeTickEnum
    {
        MilliSecond,
        ms_10
    }

    public enum TriggerModeEnum
    {
        Free_Run,
        AutoTrig,
        ManualTrig,
        OneShot,
        ContinuousScroll,
        Stop,
        Unknown
    }

    public enum TriggerDirectionEnum
    {
        Auto,
        Rising
    }
}
