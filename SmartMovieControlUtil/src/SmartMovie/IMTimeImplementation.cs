/*
 * Backs a time value with methods named after operators: comparisons and an int Compare, sign
 * changes, arithmetic, increment and decrement, double and bool views, an int Crc, frame
 * truncation and alignment against a frame length, and tests for infinity and the assigned state.
 */
using System;

namespace SmartMovie
{
    public interface IMTimeImplementation : ICloneable
    {
        double OperatorDouble();
        bool IsEqualTo(IMTimeImplementation other);
        bool IsGreater(IMTimeImplementation other);
        bool IsGreaterEqual(IMTimeImplementation other);
        bool IsSmaller(IMTimeImplementation other);
        bool IsSmallerEqual(IMTimeImplementation other);
        /// <summary>
        /// PositiveSign through Decrement return void, so any result can only live in this
        /// instance, unlike Truncated, Trunc, Aligned and Align, which return an implementation.
        /// </summary>
        void PositiveSign();
        void Add(IMTimeImplementation other);
        void NegativeSign();
        void Subtract(IMTimeImplementation other);
        void Multiply(IMTimeImplementation other);
        void Divide(IMTimeImplementation other);
        void Increment();
        void Decrement();
        bool OperatorBool();
        int Compare(IMTimeImplementation other);
        int Crc();
        IMTimeImplementation Truncated(double frameLength);
        IMTimeImplementation Trunc(double frameLength);
        long FrameAligned(double frameLength);
        IMTimeImplementation Aligned(double frameLength);
        IMTimeImplementation Align(double frameLength);
        bool IsInfinity();
        bool IsMInfinity();
        bool IsPInfinity();
        bool IsAssigned();
    }
}
