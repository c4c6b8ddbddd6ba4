/*
 * Wraps a time value in a value type whose arithmetic, comparison and hashing are all delegated to
 * an IMTimeImplementation made by the IMTimeFactory fetched from PublicInterface on each use.
 * Construction from a double and the implicit conversion both go through that factory, so it must
 * be published before any time is built or a default one is read. Sums and differences work on a
 * clone of the left operand's implementation, so neither operand changes.
 */
using System;

namespace SmartMovie
{
    /// <summary>
    /// A time value in seconds, computed through the published IMTimeFactory and its
    /// implementations. A default MTime is unassigned, which differs from zero.
    /// </summary>
    [Serializable]
    public struct MTime
    {
        /// <summary>
        /// Null in a default MTime, so every read goes through Implementation rather than this
        /// field.
        /// </summary>
        private IMTimeImplementation _implementation;

        private MTime(IMTimeImplementation implementation)
        {
            _implementation = implementation;
        }

        public MTime(double time)
        {
            _implementation = Factory.Create(time);
        }

        private static IMTimeFactory Factory
        {
            get { return PublicInterface.Get<IMTimeFactory>(); }
        }

        private IMTimeImplementation Implementation
        {
            // A default MTime gets a new unassigned implementation on each read, so it acts as
            // unassigned without storing anything.
            get { return _implementation ?? Factory.CreateUnassigned(); }
        }

        public static MTime Unassigned
        {
            get { return new MTime(Factory.CreateUnassigned()); }
        }

        public bool IsAssigned
        {
            get { return Implementation.IsAssigned(); }
        }

        public double Seconds
        {
            get { return Implementation.OperatorDouble(); }
        }

        /// <summary>
        /// Aligns this time to whole frames of the given frame length and returns it.
        /// </summary>
        public MTime Align(double frameLength)
        {
            // Replaces the stored implementation, so called on a struct variable the variable
            // itself is aligned; called on a copy, such as a property's result, only the returned
            // copy is.
            _implementation = Implementation.Aligned(frameLength);
            return this;
        }

        public override bool Equals(object obj)
        {
            // Only another MTime can be equal; a boxed double is not converted first.
            return obj is MTime && this == (MTime)obj;
        }

        public override int GetHashCode()
        {
            return Implementation.Crc();
        }

        public override string ToString()
        {
            return Seconds.ToString();
        }

        public static implicit operator MTime(double time)
        {
            return new MTime(time);
        }

        public static implicit operator double(MTime time)
        {
            return time.Seconds;
        }

        public static MTime operator +(MTime a, MTime b)
        {
            // Add and Subtract change the implementation they are called on, so a's is cloned
            // first and a keeps its value.
            IMTimeImplementation result = (IMTimeImplementation)a.Implementation.Clone();
            result.Add(b.Implementation);
            return new MTime(result);
        }

        public static MTime operator -(MTime a, MTime b)
        {
            IMTimeImplementation result = (IMTimeImplementation)a.Implementation.Clone();
            result.Subtract(b.Implementation);
            return new MTime(result);
        }

        public static bool operator ==(MTime a, MTime b)
        {
            return a.Implementation.IsEqualTo(b.Implementation);
        }

        public static bool operator !=(MTime a, MTime b)
        {
            return !a.Implementation.IsEqualTo(b.Implementation);
        }

        public static bool operator <(MTime a, MTime b)
        {
            return a.Implementation.IsSmaller(b.Implementation);
        }

        public static bool operator >(MTime a, MTime b)
        {
            return a.Implementation.IsGreater(b.Implementation);
        }

        public static bool operator <=(MTime a, MTime b)
        {
            return a.Implementation.IsSmallerEqual(b.Implementation);
        }

        public static bool operator >=(MTime a, MTime b)
        {
            return a.Implementation.IsGreaterEqual(b.Implementation);
        }
    }
}
