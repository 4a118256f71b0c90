/*
 * Holds the settings of a spectrum sweep and keeps its bin range consistent through the Rf object
 * given to LoadRf. The range is held as StartBin, NumberOfBins and Stride. The setters for center,
 * span, start and stop convert the request with Rf, shrink or move the other end with an Adjust
 * helper, then recompute the bin fields. CreatePacket serialises the fields into a byte buffer.
 * The setters and Hz need LoadRf to have been called; Validate instead returns -1 while Rf is
 * null.
 */
using System;

namespace RalraTor
{
    public class SpectrumParms
    {
        /// <summary>
        /// Bits 0 and 1 carry the trigger state set by SetTriggerOn and cleared by SetTriggerOff;
        /// the default 0x000C has bits 2 and 3 set.
        /// </summary>
        public UInt16 Flags = 0x000C;
        public UInt16 TriggerDelay = 0;
        public UInt32 CenterHz = 2450000000;
        public UInt32 SpanHz = 100000000;
        public UInt32 StartHz = 2400000000;
        public UInt32 StopHz = 2500000000;
        public Int16 TriggerPower = -20;
        public Boolean Trigger = false;
        public Int16 RefLevel = -70;
        public Byte Ranges = 1;
        public UInt32 StartBin = 48000;
        public UInt32 NumberOfBins = 2000;
        public UInt16 Stride = 1;
        public UInt16 Samples = 800;
        public UInt16 ResBW = 100;

        public RF Rf;
        
        public SpectrumParms()
        {
        }

        public SpectrumParms(SpectrumParms sp)
        {
        }

        public void LoadRf(ref RF rf)
        {
            Rf = rf;
        }

        public Int64 Hz(UInt32 step)
        {
            return ((Int64)(Rf.MHz(step) * 1000000.0));
        }

        /// <summary>
        /// InBand is given the bins themselves, in the same 0.05 MHz steps as the merged bands. For
        /// example, StartBin 48000 with 2000 bins at stride 1 checks 48000 and 50000. It returns 0
        /// when both ends pass and -1 otherwise.
        /// </summary>
        public Int32 Validate()
        {
            if (Rf == null)
            {
                return (-1);
            }

            if (!Rf.InBand(StartBin))
            {
                return (-1);
            }

            UInt32 endstep = StartBin + NumberOfBins * Stride;

            if (!Rf.InBand(endstep))
            {
                return (-1);
            }

            return (0);
        }

        /// <summary>
        /// Writes each field at the running offset i and returns the offset just past the last one.
        /// Starting at 0 that is 2+2+2+2+1+4+4+2+2 = 21, so data needs room for 21 bytes past
        /// offset. Only the fields written below are sent.
        /// </summary>
        public int CreatePacket(ref Byte[] data, Int16 offset)
        {
            Int16 i = offset;

            // Add flags
            Toolbox.ToBytes(Flags, ref data, i);
            i += 2;

            // Add trigger value
            Toolbox.ToBytes(TriggerPower, ref data, i);
            i += 2;

            // Add trigger delay.
            Toolbox.ToBytes(TriggerDelay, ref data, i);
            i += 2;

            // Add references level.
            Toolbox.ToBytes(RefLevel, ref data, i);
            i += 2;

            // Add number of ranges.
            data[i] = Ranges;
            i += 1;

            // Add start bin.
            Toolbox.ToBytes(StartBin, ref data, i);
            i += 4;

            // Add number of bins.
            Toolbox.ToBytes(NumberOfBins, ref data, i);
            i += 4;

            // Add stride.
            Toolbox.ToBytes(Stride, ref data, i);
            i += 2;

            // Add samples.
            Toolbox.ToBytes(Samples, ref data, i);
            i += 2;

            // Length.
            return (i);
        }

        public void SetCenterFrequency(double RequestedCenter)
        {
            double c = Rf.Normalize(RequestedCenter, 1);

            // The current span comes from bins times stride, so the new center keeps that span
            // unless AdjustSpan has to shrink it.
            double s = Rf.MHz(NumberOfBins * Stride);
            double a = AdjustSpan(c, s);

            UInt32 i = Rf.StepCount(c);
            NumberOfBins = Rf.StepCount(a) / Stride;
            // Integer division drops half a bin for odd counts. With center step 49000, 2000 bins
            // and stride 1, StartBin is 49000 - 1000 = 48000, and 2001 bins give the same result.
            StartBin = i - ((NumberOfBins / 2) * Stride);
        }

        /// <summary>
        /// Returns OldSpan, or less if the normalized low or high edge sits closer to NewCenter
        /// than half the span, so the span stays centered. For example, center 2450 and span 100
        /// with edges returned as 2420 and 2500 give distances 30 and 50, and the result is 60.
        /// </summary>
        public double AdjustSpan(double NewCenter, double OldSpan)
        {
            // Calculate the actual lower and upper frequencies.
            double l = Rf.Normalize((NewCenter - OldSpan / 2), 0);
            double h = Rf.Normalize((NewCenter + OldSpan / 2), 0);

            // Calculate the low and upper spans.
            double n = (NewCenter - l);
            double x = (h - NewCenter);

            // Set span.
            double s = OldSpan;

            if ((n * 2) < s)
            {
                s = (n * 2);
            }

            if ((x * 2) < s)
            {
                s = (x * 2);
            }

            return (s);
        }

        public void SetTriggerOn()
        {
            Flags |= 0x0003;
            Trigger = true;
        }

        public void SetTriggerOff()
        {
            Flags &= 0xFFFC;
            Trigger = false;
        }

        public void SetTriggerValue(Int16 power)
        {
            TriggerPower = power;
        }

        public void SetTriggerDelay(UInt16 delay)
        {
            TriggerDelay = delay;
        }

        public void SetSpan(double RequestedSpan)
        {

            double s = Rf.MHz(NumberOfBins * Stride);

            // Recovers the current center as the start plus half the current span, then fits the
            // requested span around it.
            double c = Rf.MHz(StartBin) + s / 2;

            double a = AdjustSpan(c, RequestedSpan);

            UInt32 i = Rf.StepCount(c);
            NumberOfBins = Rf.StepCount(a) / Stride;
            StartBin = i - ((NumberOfBins / 2) * Stride);
        }

        public void SetStart(double RequestedStart)
        {
            double l = Rf.Normalize(RequestedStart, 0, 2);
            double a = AdjustStop(l);

            StartBin = Rf.StepCount(l);
            // Integer division truncates: 1999 steps at stride 2 give 999 bins.
            NumberOfBins = (Rf.StepCount(a) - StartBin) / Stride;
        }

        public double AdjustStart(double NewStop)
        {
            double l = Rf.MHz(StartBin);
            double s = Rf.Normalize((NewStop - 2.0), 0, 2);

            // Keeps the start at least 2.0 below the new stop by taking the smaller of the current
            // start and the stop minus 2.0.
            return (Math.Min(s, l));
        }

        public double AdjustStop(double NewStart)
        {
            double h = Rf.MHz(StartBin + NumberOfBins * Stride);
            double s = Rf.Normalize((NewStart + 2.0), 2, 0);

            // Keeps the stop at least 2.0 above the new start by taking the larger of the current
            // stop and the start plus 2.0.
            return (Math.Max(s, h));
        }

        public void SetStop(double RequestedStop)
        {
            double h = Rf.Normalize(RequestedStop, 2, 0);
            double a = AdjustStart(h);

            StartBin = Rf.StepCount(a);
            NumberOfBins = (Rf.StepCount(h) - StartBin) / Stride;
        }

        public void SetResBW(UInt16 value)
        {
            // Samples comes from the table, so 300 gives 267. An unlisted value such as 200 gives
            // 1600 samples, while ResBW still stores 200.
            Samples = ResBW_To_Samples(value);
            ResBW = value;
        }

        public void SetRefLvl(Int16 value)
        {
            RefLevel = value;
        }

        /// <summary>
        /// Inverse of the table in ResBW_To_Samples; any unlisted sample count maps to 50.
        /// </summary>
        private UInt16 Samples_To_ResBW(Int32 value)
        {
            switch (value)
            {
                case 80:
                    return (1000);
                case 160:
                    return (500);
                case 267:
                    return (300);
                case 800:
                    return (100);
                case 1600:
                    return (50);
            }

            return (50);
        }

        private UInt16 ResBW_To_Samples(Int32 value)
        {
            switch (value)
            {
                case 1000:
                    return (80);
                case 500:
                    return (160);
                case 300:
                    return (267);
                case 100:
                    return (800);
                case 50:
                    return (1600);
                default:
                    return (1600);
            }
        }

    }
}
