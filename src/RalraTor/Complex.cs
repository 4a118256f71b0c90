/*
 * A mutable complex number with public real and imaginary parts that gives its magnitude, squared
 * magnitude and angle. The + and * operators each return a new instance and leave both operands
 * unchanged.
 */
using System;

namespace RalraTor
{
    public class Complex
    {
        public Complex(double real, double imaginary)
            {
            re = real;
            im = imaginary;
            }

        public double re;
        public double im;

        public double Mag { get { return Math.Sqrt((re * re) + (im * im)); } }
        public double MagSq { get { return (re * re) + (im * im); } }
        /// <summary>
        /// Atan2 gives the angle in radians from -π to π and copes with re = 0 without dividing.
        /// </summary>
        public double Arg { get { return Math.Atan2(im, re); } }

        public static Complex operator +(Complex c1, Complex c2)
            {
            return (new Complex(c1.re + c2.re, c1.im + c2.im));
            }

        public static Complex operator *(Complex c1, Complex c2)
            {
            // For example, (1 + 2i) * (3 + 4i) gives (3 - 8) + (4 + 6)i = -5 + 10i.
            return (new Complex(((c1.re * c2.re) - (c1.im * c2.im)),
                                              ((c1.re * c2.im) + (c2.re * c1.im))));
            }

        public override string ToString()
            {
            return (String.Format("{0} + {1}i", re, im));
            }
        }
}
