using System;

namespace Renravio.Core.Sub.Models
{

    /// <summary>
    /// Represents a factory for generating a ramp of values between a specified start and stop value,
    /// ensuring each step does not exceed a given maximum step size, starting strictly from a predefined minimum value,
    /// and clamping values within a specified range.
    /// </summary>
    public class RampFactory
    {
        /// <summary>
        /// Represents the maximum allowable step size for the ramp generation.
        /// </summary>
        private readonly double _maxStepSize;

        /// <summary>
        /// Represents the maximum value for the ramp.
        /// </summary>
        private readonly double _maxValue;

        /// <summary>
        /// Represents the minimum value for the ramp.
        /// </summary>
        private readonly double _minValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RampFactory"/> class.
        /// </summary>
        /// <param name="maxStepSize">The maximum step size for the ramp.</param>
        /// <param name="minValue">The minimum value for the ramp.</param>
        /// <param name="maxValue">The maximum value for the ramp.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="maxStepSize"/> is not a positive value or when <paramref name="maxValue"/> is not greater than <paramref name="minValue"/>.</exception>
        public RampFactory(double maxStepSize, double minValue, double maxValue)
        {
            // A zero or negative step would make the step count infinite or negative.
            if (maxStepSize <= 0)
                throw new ArgumentException("argument must be positive", "maxStepSize");
            // Equal bounds are also rejected, so the range always has positive width.
            if (maxValue <= minValue)
                throw new ArgumentException("maxValue must be greater than minValue");

            _maxStepSize = maxStepSize;
            _minValue = minValue;
            _maxValue = maxValue;
        }


        /// <summary>
        /// Computes an array of values representing a gradual ramp from a specified starting to ending value,
        /// ensuring each step does not exceed a predefined maximum step size. The ramp maintains a fixed interval between values.
        /// </summary>
        /// <param name="start">The starting value of the ramp. It will be adjusted to the maximum allowed if it exceeds.</param>
        /// <param name="stop">The ending value of the ramp. It will be adjusted to the maximum allowed if it exceeds.</param>
        /// <returns>An array of doubles representing the ramp from start to stop, conforming to the specified step size.</returns>
        /// <remarks>
        /// This method calculates the number of steps required to reach from the start to the stop values,
        /// ensuring that no single step exceeds the predefined maximum step size. It also ensures the ramp order is retained,
        /// with the final value exactly equal to the stop value provided, backward looking algorithm.
        /// </remarks>
        public double[] ComputeFixedIntervalRamp(double start, double stop)
        {
            // Constrain start and stop within the allowed range.
            if (start > _maxValue) start = _maxValue;
            // Clamping happens before the delta is taken, so an out-of-range request ramps only to
            // the nearest bound.
            if (start < _minValue) start = _minValue;
            if (stop > _maxValue) stop = _maxValue;
            if (stop < _minValue) stop = _minValue;

            // Calculate the total change needed from start to stop.
            var deltaMagnitude = Math.Abs(stop - start);

            // Determine the direction of the ramp based on whether the stop value is greater than the start value.
            var adjustedStepSize = (stop > start) ? _maxStepSize : -_maxStepSize;

            // Calculate the number of steps required to achieve the desired change in values without exceeding the maximum step size.
            var numberOfSteps = (int)Math.Ceiling(deltaMagnitude / _maxStepSize);

            // Example with step 10 from 0 to 25: the length is ceil(25/10) = 3, and filled
            // backwards this gives {5, 15, 25}. The start value itself is never included; only the
            // last element is pinned to stop. When start equals stop the array is empty.
            var fixedRamp = new double[numberOfSteps];
            var currentValue = stop;

            // Build the ramp array backwards from the stop value to the start value.
            for (var i = numberOfSteps - 1; i >= 0; i--)
            {
                // Filling from the end pins the last element exactly to stop, and any remainder
                // falls into the first step.
                fixedRamp[i] = currentValue;
                currentValue -= adjustedStepSize;
            }

            return fixedRamp;
        }



        /// <summary>
        /// Computes a ramp of integers between a given start and stop value, ensuring each step adheres to a maximum step size.
        /// The ramp maintains a fixed interval between values, similar to <see cref="ComputeFixedIntervalRamp(double, double)"/>,
        /// and therefore, the related limitations also apply.
        /// </summary>
        /// <param name="start">The starting integer value for the ramp. Should be within the method's operational range defined by the maxValue and minValue.</param>
        /// <param name="stop">The ending integer value for the ramp. Should be within the method's operational range defined by the maxValue and minValue.</param>
        /// <returns>An array of integers representing the ramp from the specified start to the stop value, adhering to the maximum step size.</returns>
        /// <remarks>
        /// This method internally utilizes <see cref="ComputeFixedIntervalRamp(double, double)"/> to compute a double-valued ramp, then casts the values to integers.
        /// The immediate effect and limitations of the double-value ramp computation directly influence the results of this method.
        /// <para>
        /// Due to the reliance on <see cref="ComputeFixedIntervalRamp"/>, particularly, ensure the start and stop values are within the range specified by maxValue and minValue.
        /// Exceptions arising from the double-value computation could propagate through this method as well.
        /// </para>
        /// </remarks>
        public int[] ComputeFixedIntervalRampIntegers(int start, int stop)
        {
            // Clamping and step counting happen in the double version, so the same empty-array and
            // omitted-start behavior applies.
            double[] doubleRamp = ComputeFixedIntervalRamp(start, stop);

            int[] intRamp = new int[doubleRamp.Length];  // Initialize an integer array with the same length as the double-array.

            for (int i = 0; i < doubleRamp.Length; i++)
            {
                // The cast truncates toward zero, so with a fractional step size 2.7 becomes 2 and
                // -2.7 becomes -2.
                intRamp[i] = (int)doubleRamp[i];  // Explicitly cast each element.
            }

            return intRamp;
        }
    }
}
