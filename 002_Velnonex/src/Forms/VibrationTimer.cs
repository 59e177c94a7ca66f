/*
 * Wraps a running timer so that each read of its value passes through a conversion delegate, and
 * builds oscillating timers on top of that. The three ConvertingTimer classes differ only in the
 * source timer and the delegate's types, and Initialize and Abort go straight to the source.
 * VibrationTimer and VibrationTimerF pair a timer that resets itself through its own handler with
 * a delegate that adds a mid value to GraphicEffectUtil's zig-zag of the current value.
 */
using Sansa.Runtime;
using System.Drawing;
using Velnonex.Drawing;

namespace Velnonex.Forms
{
    public class ConvertingTimerIntInt
    {
        IntTimer _src;
        F _f;

        public delegate int F(int value);

        public ConvertingTimerIntInt(IntTimer s, F f)
        {
            _src = s;
            _f = f;
        }

        /// <summary>
        /// The conversion runs on every call and nothing is cached, so the delegate always sees the
        /// source's value at that moment.
        /// </summary>
        public int value()
        {
            return _f(_src.value());
        }

        public void Initialize()
        {
            _src.Initialize();
        }
        public void Abort()
        {
            _src.Abort();
        }
    }

    public class ConvertingTimerDoubleDouble
    {
        DoubleTimer _src;
        F _f;

        public delegate double F(double value);

        public ConvertingTimerDoubleDouble(DoubleTimer s, F f)
        {
            _src = s;
            _f = f;
        }

        public double value()
        {
            return _f(_src.value());
        }

        public void Initialize()
        {
            _src.Initialize();
        }

        public void Abort()
        {
            _src.Abort();
        }
    }

    public class ConvertingTimerIntColor
    {
        IntTimer _src;
        F _f;

        public delegate Color F(int value);

        public ConvertingTimerIntColor(IntTimer s, F f)
        {
            _src = s;
            _f = f;
        }

        public Color value()
        {
            return _f(_src.value());
        }

        public void Initialize()
        {
            _src.Initialize();
        }
        public void Abort()
        {
            _src.Abort();
        }
    }

    /// <summary>
    /// Its value is midvalue plus LinearZigZag applied to the source's FinalValue, its current
    /// value and amp.
    /// </summary>
    public class VibrationTimer : ConvertingTimerIntInt
    {
        public VibrationTimer(IntTimer src, int midvalue, int amp)
            : base(src, CreateDelegate(src, midvalue, amp))
        {
        }

        /// <summary>
        /// The delegate captures src, midvalue and amp, so each VibrationTimer keeps its own
        /// settings.
        /// </summary>
        static ConvertingTimerIntInt.F CreateDelegate(IntTimer src, int midvalue, int amp)
        {
            return delegate(int value)
            {
                return midvalue + GraphicEffectUtil.LinearZigZag(src.FinalValue, value, amp);
            };
        }

        /// <summary>
        /// Same as the five-argument overload with no extra tick handler.
        /// </summary>
        public static VibrationTimer Create(IPlatformBridge platform, int midvalue, int amp, double cycle_sec)
        {
            return Create(platform, midvalue, amp, cycle_sec, null);
        }

        /// <summary>
        /// cycle_sec is converted to root-timer ticks once, when the timer is built, and the
        /// anonymous method reuses that number on every reset.
        /// </summary>
        public static VibrationTimer Create(IPlatformBridge platform, int midvalue, int amp, double cycle_sec, DTimerHandler.D tick)
        {
            int cycle = platform.getRootTimer().secondToTick(cycle_sec);
            // Declared before it is assigned so the handler below can refer to the timer it
            // belongs to; t must already hold the timer when the handler runs.
            IntTimer t = null;

            t = new IntTimer(platform,
                new DTimerHandler(delegate()
                {
                    // The handler resets the same timer it belongs to, with cycle as its fourth
                    // and fifth arguments. The optional tick delegate is handed to DTimerHandler
                    // alongside it.
                    t.reset(
                        0,
                        1,
                        0,
                        cycle,
                        cycle,
                        true);
                }, tick));
            return new VibrationTimer(t, midvalue, amp);
        }
    }

    public class VibrationTimerF : ConvertingTimerDoubleDouble
    {
        public VibrationTimerF(DoubleTimer src, float midvalue, float amp)
            : base(src, CreateDelegate(src, midvalue, amp))
        {
        }

        static ConvertingTimerDoubleDouble.F CreateDelegate(DoubleTimer src, float midvalue, float amp)
        {
            // Works in float: FinalValue and the current value are narrowed from double before
            // LinearZigZagF, and the float sum is widened back to double.
            return delegate(double value)
            {
                return midvalue + GraphicEffectUtil.LinearZigZagF(
                    (float)src.FinalValue, (float)value, amp);
            };
        }

        public static VibrationTimerF Create(IPlatformBridge platform, float midvalue, float amp, double cycle_sec)
        {
            return Create(platform, midvalue, amp, cycle_sec, null);
        }

        /// <summary>
        /// Built like VibrationTimer.Create but on a DoubleTimer; its reset passes 1 as the fourth
        /// argument where the int version passes cycle.
        /// </summary>
        public static VibrationTimerF Create(IPlatformBridge platform, float midvalue, float amp, double cycle_sec, DTimerHandler.D tick)
        {
            int cycle = platform.getRootTimer().secondToTick(cycle_sec);
            DoubleTimer t = null;

            t = new DoubleTimer(platform,
                new DTimerHandler(delegate()
                {
                    t.reset(
                        0,
                        1,
                        0,
                        1,
                        cycle,
                        true);
                }, tick));
            return new VibrationTimerF(t, midvalue, amp);
        }
    }
}
